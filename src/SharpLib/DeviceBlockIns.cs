using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Блок входов. Раскладка (TOTAL_SIZE байт): INS_COUNT записей по IN_SIZE: тактика (1),
    /// инверсия (1), диапазон (1), длительность (2), опорное напряжение (2), коэффициент (4),
    /// уровни 0 и 1 (float, по 4). Опорное напряжение передается всегда; ПО ниже
    /// UREF_VER_* его не использует.
    /// </summary>
    public class DeviceBlockIns : DeviceBlockBase
    {
        /// <summary>
        /// Число входов (вкладка тактики и фильтр телеметрии работают с входами 0..9)
        /// </summary>
        public const int INS_COUNT = 10;
        public const int IN_SIZE = 1 + 1 + 1 + 2 + 2 + 4 + 4 + 4;
        public const int TOTAL_SIZE = INS_COUNT * IN_SIZE;

        /// <summary>
        /// Версия ПО, с которой устройство использует опорное напряжение
        /// </summary>
        public const int UREF_VER_MAJOR = 1;
        public const int UREF_VER_MINOR = 9;
        public const int UREF_VER_BUILD = 0;

        private DeviceBlockIn[] _ins;

        public DeviceBlockIn[] Ins
        {
            get { return _ins; }
            set { _ins = value; }
        }

        /// <summary>
        /// Опорное напряжение аналоговых входов поддерживается ПО устройства
        /// </summary>
        [XmlIgnore]
        public bool IsURefSupported
        {
            get { return !IsVerBelow(UREF_VER_MAJOR, UREF_VER_MINOR, UREF_VER_BUILD); }
        }

        public DeviceBlockIns()
            : base(DeviceBlockBaseTyp.Ins)
        {
            Ins = new DeviceBlockIn[INS_COUNT];
            for (int i = 0; i < Ins.Length; i++)
                Ins[i] = new DeviceBlockIn();
        }

        /// <summary>
        /// Зажигание может быть только на одном входе: у остальных входов тактика "Зажигание"
        /// сбрасывается в None.
        /// </summary>
        public void SetTacticIgnition(int index)
        {
            for (int i = 0; i < Ins.Length; i++)
            {
                if (i != index && Ins[i].InTactic == InputTactic.Ignition)
                {
                    Ins[i].InTactic = InputTactic.None;
                    IsDirty = true;
                }
            }
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Ins.Length; i++)
            {
                Ins[i].InTactic = InputTactic.None;
                Ins[i].InTime = (ushort)InputDuration2.Ms100;
                Ins[i].InInvert = 0;
                Ins[i].InFactor = 1;
                Ins[i].InValue_0 = 0;
                Ins[i].InValue_1 = 0;
                Ins[i].InRange = 0;
                Ins[i].URef = 3300;
            }
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < INS_COUNT; i++)
            {
                DeviceBlockIn item = Ins[i];
                list.AddByte8((byte)item.InTactic);
                list.AddByte8(item.InInvert);
                list.AddByte8(item.InRange);
                list.AddByte16(item.InTime, Endianess.Little);
                list.AddByte16(item.URef, Endianess.Little);
                list.AddByte32(item.InFactor, Endianess.Little);
                list.AddFloat(item.InValue_0);
                list.AddFloat(item.InValue_1);
            }
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < INS_COUNT; i++)
            {
                DeviceBlockIn item = Ins[i];
                item.InTactic = (InputTactic)list.GetByte8();
                item.InInvert = list.GetByte8();
                item.InRange = list.GetByte8();
                item.InTime = list.GetByte16(Endianess.Little);
                item.URef = list.GetByte16(Endianess.Little);
                item.InFactor = list.GetByte32(Endianess.Little);
                item.InValue_0 = list.GetFloat();
                item.InValue_1 = list.GetFloat();
            }
            return true;
        }
    }
}
