/*
 * Converts the loop block between device bytes and per-loop objects: a four-byte header, then ten
 * three-byte loop records. OnRead packs each loop's five booleans into one flags byte using the
 * FLAG_* masks. OnWrite unpacks the same masks back into the DeviceBlockShl objects that the
 * constructor creates once. Both methods must keep the same field order and masks, or a round trip
 * through the device moves values between fields.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Блок шлейфов. Раскладка (TOTAL_SIZE байт): начальный индекс шлейфов (1), время задержки на
    /// вход (2), флаг ожидания (1), затем SHLS_COUNT записей по SHL_SIZE: тип (1), уточненный тип
    /// (1), признаки (1: FLAG_*).
    /// </summary>
    public class DeviceBlockShls : DeviceBlockBase
    {
        /// <summary>
        /// Число шлейфов (модель проверяет первые 10 шлейфов по 10 входам)
        /// </summary>
        public const int SHLS_COUNT = 10;
        public const int SHL_SIZE = 3;
        /// <summary>
        /// 34 bytes in all. The header fills offsets 0-3 and loop i starts at offset 4 + 3*i, so
        /// the tenth loop (i = 9) takes bytes 31-33.
        /// </summary>
        public const int TOTAL_SIZE = 1 + 2 + 1 + SHLS_COUNT * SHL_SIZE;

        /// <summary>
        /// Each mark has its own bit. Bits above 0x10 have no mask, so any value the device keeps
        /// there is dropped by OnWrite and returned as zero by OnRead.
        /// </summary>
        public const byte FLAG_AUTO = 0x01;
        public const byte FLAG_PAUSE = 0x02;
        public const byte FLAG_MARK_KTS = 0x04;
        public const byte FLAG_MARK_WATER = 0x08;
        public const byte FLAG_MARK_GAS = 0x10;

        private byte _index;
        private ushort _timeEntry;
        private byte _flagPending;
        private DeviceBlockShl[] _shls;

        /// <summary>
        /// Индекс первого шлейфа устройства в разделе
        /// </summary>
        public byte Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Время задержки на вход, с
        /// </summary>
        public ushort TimeEntry
        {
            get { return _timeEntry; }
            set { _timeEntry = value; }
        }

        public byte FlagPending
        {
            get { return _flagPending; }
            set { _flagPending = value; }
        }

        public DeviceBlockShl[] Shls
        {
            get { return _shls; }
            set { _shls = value; }
        }

        public DeviceBlockShls()
            : base(DeviceBlockBaseTyp.Shls)
        {
            Shls = new DeviceBlockShl[SHLS_COUNT];
            for (int i = 0; i < Shls.Length; i++)
                Shls[i] = new DeviceBlockShl();
        }

        protected override void OnFactory()
        {
            Index = 0;
            TimeEntry = 0;
            FlagPending = 0;
            for (int i = 0; i < Shls.Length; i++)
            {
                Shls[i].Typ = MirevelShlTyp.Default;
                Shls[i].TypDetailedOverride = MirevelShlTypDetailed.Unknow;
                Shls[i].Auto = false;
                Shls[i].Pause = false;
                Shls[i].IsMark_Kts = false;
                Shls[i].IsMark_Water = false;
                Shls[i].IsMark_Gas = false;
            }
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(Index);
            // Low byte first: a TimeEntry of 300 (0x012C) goes out as 0x2C, 0x01 at offsets 1 and
            // 2.
            list.AddByte16(TimeEntry, Endianess.Little);
            list.AddByte8(FlagPending);
            for (int i = 0; i < SHLS_COUNT; i++)
            {
                DeviceBlockShl shl = Shls[i];
                // The flags byte restarts at zero for every loop, so bits from the previous loop
                // never carry over. Auto plus IsMark_Gas, for example, gives 0x01 | 0x10 = 0x11.
                byte flags = 0;
                if (shl.Auto) flags |= FLAG_AUTO;
                if (shl.Pause) flags |= FLAG_PAUSE;
                if (shl.IsMark_Kts) flags |= FLAG_MARK_KTS;
                if (shl.IsMark_Water) flags |= FLAG_MARK_WATER;
                if (shl.IsMark_Gas) flags |= FLAG_MARK_GAS;
                list.AddByte8((byte)shl.Typ);
                list.AddByte8((byte)shl.TypDetailedOverride);
                list.AddByte8(flags);
            }
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // The length is checked before the header is read, so a short buffer changes neither
            // the header nor any loop.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            Index = list.GetByte8();
            TimeEntry = list.GetByte16(Endianess.Little);
            FlagPending = list.GetByte8();
            for (int i = 0; i < SHLS_COUNT; i++)
            {
                DeviceBlockShl shl = Shls[i];
                // Enum casts do not validate, so an unknown type byte survives the round trip as
                // its raw value.
                shl.Typ = (MirevelShlTyp)list.GetByte8();
                shl.TypDetailedOverride = (MirevelShlTypDetailed)list.GetByte8();
                // Each mask is tested on its own, so a stored 0xFF sets all five booleans and is
                // written back by OnRead as 0x1F.
                byte flags = list.GetByte8();
                shl.Auto = (flags & FLAG_AUTO) != 0;
                shl.Pause = (flags & FLAG_PAUSE) != 0;
                shl.IsMark_Kts = (flags & FLAG_MARK_KTS) != 0;
                shl.IsMark_Water = (flags & FLAG_MARK_WATER) != 0;
                shl.IsMark_Gas = (flags & FLAG_MARK_GAS) != 0;
            }
            return true;
        }
    }
}
