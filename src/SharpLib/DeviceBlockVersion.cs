/*
 * Holds the version block that the device reports about itself: device type, firmware version
 * parts, hardware and software revisions, and serial number. OnWrite parses a received 12-byte
 * image into these fields and passes the version on through SetVerDevice. OnRead packs the fields
 * back in the same order. IsVerKnown and IsVerBelow work from the parsed parts, and OnFactory
 * zeroes everything, which makes the version unknown again.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Блок версии: тип устройства, версия ПО hi.lo.lit, база, ревизии аппаратуры и ПО,
    /// серийный номер. Только читается из устройства (CmdWrite - Unknown).
    /// Раскладка, 12 байт: тип устройства 2 (младший первым), Hi 1, Lo 1, Lit 1, Base 1,
    /// HwRev 1, SwRev 1, серийный номер 4 (младший первым).
    /// </summary>
    public class DeviceBlockVersion : DeviceBlockBase
    {
        /// <summary>
        /// Twelve bytes: 2 for the device type, one byte each for the six fields Hi through SwRev,
        /// and 4 for the serial.
        /// </summary>
        public const Int32 TOTAL_SIZE = 2 + 6 + 4;

        private MirevelDeviceTyp _deviceTyp;
        private byte _hi;
        private byte _lo;
        private byte _lit;
        private byte _base;
        private byte _hwRev;
        private byte _swRev;
        private uint _serial;

        // Тип устройства, сообщенный самим устройством
        public MirevelDeviceTyp DeviceTyp
        {
            get { return _deviceTyp; }
            set { _deviceTyp = value; }
        }

        public byte Hi
        {
            get { return _hi; }
            set { _hi = value; }
        }

        public byte Lo
        {
            get { return _lo; }
            set { _lo = value; }
        }

        public byte Lit
        {
            get { return _lit; }
            set { _lit = value; }
        }

        public byte Base
        {
            get { return _base; }
            set { _base = value; }
        }

        public byte HwRev
        {
            get { return _hwRev; }
            set { _hwRev = value; }
        }

        public byte SwRev
        {
            get { return _swRev; }
            set { _swRev = value; }
        }

        public uint Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        /// <summary>
        /// Returning Unknown marks writing this block to the device as unsupported.
        /// </summary>
        public override DeviceCmd CmdWrite
        {
            get { return DeviceCmd.Unknown; }
        }

        public DeviceBlockVersion()
            : base(DeviceBlockBaseTyp.Version)
        {
            // Until OnWrite parses a reply, the device type stays Unknow.
            _deviceTyp = MirevelDeviceTyp.Unknow;
        }

        /// <summary>
        /// Версия прочитана: хотя бы одна из частей Hi, Lo, Lit, Base не 0
        /// </summary>
        public bool IsVerKnown()
        {
            // HwRev, SwRev and the serial are not checked, so a reply with only those fields set
            // still counts as unknown.
            return !(_hi == 0 && _lo == 0 && _lit == 0 && _base == 0);
        }

        /// <summary>
        /// Версия блока ниже major.minor.build. Пока версия не прочитана, результат false.
        /// </summary>
        public new bool IsVerBelow(int major, int minor, int build)
        {
            // Compares Hi, then Lo, then Lit, and ignores Base. For version 1.6.50 against 1.6.97,
            // Hi and Lo match and 50 < 97 gives true. For 2.0.0 against 1.6.97, Hi differs and 2 <
            // 1 gives false.
            if (!IsVerKnown())
                return false;
            if (_hi != major)
                return _hi < major;
            if (_lo != minor)
                return _lo < minor;
            return _lit < build;
        }

        public override string ToString()
        {
            // Hi 1, Lo 6, Lit 97 gives "1.6.97"; Base 3 would append ".3".
            string text = _hi + "." + _lo + "." + _lit;
            if (_base != 0)
                text += "." + _base;
            return text;
        }

        protected override void OnFactory()
        {
            // Zeroing Hi, Lo, Lit and Base makes IsVerKnown false again until the next read.
            _deviceTyp = MirevelDeviceTyp.Unknow;
            _hi = 0;
            _lo = 0;
            _lit = 0;
            _base = 0;
            _hwRev = 0;
            _swRev = 0;
            _serial = 0;
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            // The field order and byte order here must mirror OnWrite, which reads the type first,
            // little-endian, and the serial last.
            list.AddByte16((UInt16)_deviceTyp, Endianess.Little);
            list.AddByte8(_hi);
            list.AddByte8(_lo);
            list.AddByte8(_lit);
            list.AddByte8(_base);
            list.AddByte8(_hwRev);
            list.AddByte8(_swRev);
            list.AddByte32(_serial, Endianess.Little);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // All fields are read into locals before any is stored, so the block's fields change
            // only after every read from the buffer has returned.
            MirevelDeviceTyp deviceTyp = (MirevelDeviceTyp)list.GetByte16(Endianess.Little);
            byte hi = list.GetByte8();
            byte lo = list.GetByte8();
            byte lit = list.GetByte8();
            byte bas = list.GetByte8();
            byte hwRev = list.GetByte8();
            byte swRev = list.GetByte8();
            uint serial = list.GetByte32(Endianess.Little);
            _deviceTyp = deviceTyp;
            _hi = hi;
            _lo = lo;
            _lit = lit;
            _base = bas;
            _hwRev = hwRev;
            _swRev = swRev;
            _serial = serial;
            // Сам блок версии тоже знает версию ПО устройства
            SetVerDevice(_hi, _lo, _lit, _hwRev, _swRev);
            return true;
        }
    }
}
