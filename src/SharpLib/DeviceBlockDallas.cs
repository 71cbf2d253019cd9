/*
 * Holds eight 64-bit 1-Wire sensor IDs and converts them to 64 bytes. OnRead splits each ID into
 * two little-endian 32-bit halves, low half first. OnWrite rebuilds each ID from those halves
 * after checking the length. OnFactory zeroes the existing objects rather than replacing them.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Блок термодатчиков: ROMS_COUNT идентификаторов 1-Wire по 8 байт (младший байт первым);
    /// 0 - место свободно.
    /// </summary>
    public class DeviceBlockDallas : DeviceBlockBase
    {
        /// <summary>
        /// Число мест (окно поиска датчиков сверяет 8 мест блока)
        /// </summary>
        public const int ROMS_COUNT = 8;
        /// <summary>
        /// 8 slots of 8 bytes give 64 bytes.
        /// </summary>
        public const int TOTAL_SIZE = ROMS_COUNT * 8;

        private DallasRomId[] _roms;

        public DallasRomId[] Roms
        {
            get { return _roms; }
            set { _roms = value; }
        }

        public DeviceBlockDallas()
            : base(DeviceBlockBaseTyp.Dallas)
        {
            // Every slot gets an object here because OnFactory and OnWrite only set Value64 on
            // existing entries.
            Roms = new DallasRomId[ROMS_COUNT];
            for (int i = 0; i < Roms.Length; i++)
                Roms[i] = new DallasRomId(0);
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Roms.Length; i++)
                Roms[i].Value64 = 0;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < ROMS_COUNT; i++)
            {
                // Writing the low half first and then the high half, both little-endian, gives the
                // same byte order as one little-endian 64-bit value.
                list.AddByte32((UInt32)Roms[i].Value64, Endianess.Little);
                list.AddByte32((UInt32)(Roms[i].Value64 >> 32), Endianess.Little);
            }
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // A short buffer is rejected before any slot changes, so the block keeps its old IDs.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < ROMS_COUNT; i++)
            {
                UInt64 lo = list.GetByte32(Endianess.Little);
                UInt64 hi = list.GetByte32(Endianess.Little);
                // For example, lo 0x00000001 and hi 0x28000000 give 0x2800000000000001; hi is
                // widened to UInt64 before the shift, so no bits are lost.
                Roms[i].Value64 = lo | (hi << 32);
            }
            return true;
        }
    }
}
