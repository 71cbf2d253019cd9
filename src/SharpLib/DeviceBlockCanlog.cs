using System;

namespace SharpLib
{
    /// <summary>
    /// CAN-LOG: состояние (не 0 - включен; занимает интерфейс RS-232, общий с датчиками LLS) и
    /// протокол (0 - V1, 1 - V2, 2 - V4). Раскладка: CanlogState 1 байт, CanlogProto 1 байт.
    /// Блок поддерживается ПО устройства начиная с версии 1.7.30.
    /// </summary>
    public class DeviceBlockCanlog : DeviceBlockBase
    {
        public const Int32 TOTAL_SIZE = 1 + 1;

        private Byte _canlogState;
        private Byte _canlogProto;

        public Byte CanlogState
        {
            get { return _canlogState; }
            set { _canlogState = value; }
        }

        public Byte CanlogProto
        {
            get { return _canlogProto; }
            set { _canlogProto = value; }
        }

        public DeviceBlockCanlog()
            : base(DeviceBlockBaseTyp.Canlog)
        {
        }

        protected override void OnFactory()
        {
            CanlogState = 0;
            CanlogProto = 0;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(CanlogState);
            list.AddByte8(CanlogProto);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            CanlogState = list.GetByte8();
            CanlogProto = list.GetByte8();
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Без поддержки блок не читается и не пишется, закладка CAN-LOG недоступна, а Mirag_DT_01
            // не опрашивает его состояние.
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 7, 30))
                IsSupportedByFirmware = false;
        }
    }
}
