/*
 * Converts CAN controller settings to 5 bytes and back: a state byte followed by the baud rate as
 * a 32-bit little-endian number. OnRead and OnWrite use the same field order, and OnFactory resets
 * to disabled at the Speed500 rate.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// CAN-контроллер: состояние (не 0 - включен) и скорость обмена (значение MirevelCanSpeed,
    /// Кбит/с). Раскладка: CanState 1 байт, CanBaudrate 4 байта.
    /// </summary>
    public class DeviceBlockCan : DeviceBlockBase
    {
        public const Int32 TOTAL_SIZE = 1 + 4;

        private Byte _canState;
        private UInt32 _canBaudrate;

        public Byte CanState
        {
            get { return _canState; }
            set { _canState = value; }
        }

        public UInt32 CanBaudrate
        {
            get { return _canBaudrate; }
            set { _canBaudrate = value; }
        }

        public DeviceBlockCan()
            : base(DeviceBlockBaseTyp.Can)
        {
        }

        protected override void OnFactory()
        {
            CanState = 0;
            // The enum value is stored as a raw number, so OnWrite can also load rates that are
            // not members of MirevelCanSpeed.
            CanBaudrate = (UInt32)MirevelCanSpeed.Speed500;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(CanState);
            // Low byte first: a value of 500 (0x000001F4) is sent as F4 01 00 00.
            list.AddByte32(CanBaudrate, Endianess.Little);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Only the first TOTAL_SIZE bytes are parsed, so any bytes after the 5-byte layout are
            // ignored.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            CanState = list.GetByte8();
            CanBaudrate = list.GetByte32(Endianess.Little);
            return true;
        }
    }
}
