// Заглушки типов, которые пишут другие части проекта (блоки конфигурации наборов 1 и 2, их
// перечисления); нужны только для сборки. При слиянии заменяются настоящими типами.
namespace SharpLib
{
    public class BluetoothMac { }

    public enum SibAnalogInTyp { Internal = 0 }

    public enum Calib2Type { Table1 = 1 }

    public enum TelemType { Temperature = 0 }

    public enum TaskType { FirmwareUpd = 0 }

    public class DeviceBlockSti : DeviceBlockBase
    {
        public DeviceBlockSti() : base(DeviceBlockBaseTyp.Sti) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockShls : DeviceBlockBase
    {
        public DeviceBlockShls() : base(DeviceBlockBaseTyp.Shls) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockOutputs : DeviceBlockBase
    {
        public DeviceBlockOutputs() : base(DeviceBlockBaseTyp.Outputs) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockRcd : DeviceBlockBase
    {
        public DeviceBlockRcd() : base(DeviceBlockBaseTyp.Rcd) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockIns : DeviceBlockBase
    {
        public DeviceBlockIns() : base(DeviceBlockBaseTyp.Ins) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockMi : DeviceBlockBase
    {
        public DeviceBlockMi() : base(DeviceBlockBaseTyp.Mi) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockMiMars : DeviceBlockBase
    {
        public DeviceBlockMiMars() : base(DeviceBlockBaseTyp.MiMars) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockDallas : DeviceBlockBase
    {
        public DeviceBlockDallas() : base(DeviceBlockBaseTyp.Dallas) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockTamper : DeviceBlockBase
    {
        public DeviceBlockTamper() : base(DeviceBlockBaseTyp.Tamper) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockRs485 : DeviceBlockBase
    {
        public DeviceBlockRs485() : base(DeviceBlockBaseTyp.Rs485) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockDns : DeviceBlockBase
    {
        public DeviceBlockDns() : base(DeviceBlockBaseTyp.Dns) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSms : DeviceBlockBase
    {
        public DeviceBlockSms() : base(DeviceBlockBaseTyp.Sms) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockEgts : DeviceBlockBase
    {
        public DeviceBlockEgts() : base(DeviceBlockBaseTyp.Egts) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTactic : DeviceBlockBase
    {
        public DeviceBlockSibTactic() : base(DeviceBlockBaseTyp.SibTactic) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTelem : DeviceBlockBase
    {
        public DeviceBlockSibTelem() : base(DeviceBlockBaseTyp.SibTelem) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTelem2 : DeviceBlockBase
    {
        public DeviceBlockSibTelem2() : base(DeviceBlockBaseTyp.SibTelem2) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTelem2Channels : DeviceBlockBase
    {
        public DeviceBlockSibTelem2Channels() : base(DeviceBlockBaseTyp.SibTelem2Channels) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTelemEvents : DeviceBlockBase
    {
        public DeviceBlockSibTelemEvents() : base(DeviceBlockBaseTyp.SibTelemEvents) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibLls : DeviceBlockBase
    {
        public DeviceBlockSibLls() : base(DeviceBlockBaseTyp.SibLls) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTrack : DeviceBlockBase
    {
        public DeviceBlockSibTrack() : base(DeviceBlockBaseTyp.SibTrack) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibTrack2 : DeviceBlockBase
    {
        public DeviceBlockSibTrack2() : base(DeviceBlockBaseTyp.SibTrack2) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_2_3 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_2_3() : base(DeviceBlockBaseTyp.SibCalib_2_3) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_3_0 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_3_0() : base(DeviceBlockBaseTyp.SibCalib_3_0) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_3_1 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_3_1() : base(DeviceBlockBaseTyp.SibCalib_3_1) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_3_2 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_3_2() : base(DeviceBlockBaseTyp.SibCalib_3_2) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_3_3 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_3_3() : base(DeviceBlockBaseTyp.SibCalib_3_3) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_4_0 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_4_0() : base(DeviceBlockBaseTyp.SibCalib_4_0) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_4_1 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_4_1() : base(DeviceBlockBaseTyp.SibCalib_4_1) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_4_2 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_4_2() : base(DeviceBlockBaseTyp.SibCalib_4_2) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib_4_3 : DeviceBlockBase
    {
        public DeviceBlockSibCalib_4_3() : base(DeviceBlockBaseTyp.SibCalib_4_3) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_0 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_0() : base(DeviceBlockBaseTyp.SibCalib2_0) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_1 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_1() : base(DeviceBlockBaseTyp.SibCalib2_1) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_2 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_2() : base(DeviceBlockBaseTyp.SibCalib2_2) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_3 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_3() : base(DeviceBlockBaseTyp.SibCalib2_3) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_4 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_4() : base(DeviceBlockBaseTyp.SibCalib2_4) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_5 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_5() : base(DeviceBlockBaseTyp.SibCalib2_5) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_6 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_6() : base(DeviceBlockBaseTyp.SibCalib2_6) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_7 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_7() : base(DeviceBlockBaseTyp.SibCalib2_7) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_8 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_8() : base(DeviceBlockBaseTyp.SibCalib2_8) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockSibCalib2_9 : DeviceBlockBase
    {
        public DeviceBlockSibCalib2_9() : base(DeviceBlockBaseTyp.SibCalib2_9) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockVoice : DeviceBlockBase
    {
        public DeviceBlockVoice() : base(DeviceBlockBaseTyp.Voice) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockData : DeviceBlockBase
    {
        public DeviceBlockData() : base(DeviceBlockBaseTyp.Data) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockCan : DeviceBlockBase
    {
        public DeviceBlockCan() : base(DeviceBlockBaseTyp.Can) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockCanlog : DeviceBlockBase
    {
        public DeviceBlockCanlog() : base(DeviceBlockBaseTyp.Canlog) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }

    public class DeviceBlockBluetooth : DeviceBlockBase
    {
        public DeviceBlockBluetooth() : base(DeviceBlockBaseTyp.Bluetooth) { }
        protected override void OnFactory() { }
        protected override byte[] OnRead() { return new byte[0]; }
        protected override bool OnWrite(byte[] buffer) { return true; }
    }
}
