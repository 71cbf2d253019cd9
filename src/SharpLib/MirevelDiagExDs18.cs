/*
 * Packs one external temperature sensor slot as an 8-byte ROM code, a presence byte and a float
 * temperature, 13 bytes in all. Read writes the ROM through Mem.PutByte64 in little-endian order.
 * Write rebuilds it from two 32-bit reads, low half first.
 */
namespace SharpLib
{
    /// <summary>
    /// Один внешний термодатчик: Rom (8, код ROM, младший байт первым), Present (1: не 0 - датчик
    /// отвечает), Tmp (float, 4, °C); TOTAL_SIZE = 13 байт. Rom = 0 - к месту не привязан
    /// датчик.
    /// </summary>
    public class MirevelDiagExDs18
    {
        public const int TOTAL_SIZE = 13;

        private DallasRomId _rom;
        private byte _present;
        private float _tmp;

        public DallasRomId Rom
        {
            get { return _rom; }
            set { _rom = value; }
        }

        public byte Present
        {
            get { return _present; }
            set { _present = value; }
        }

        public float Tmp
        {
            get { return _tmp; }
            set { _tmp = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelDiagExDs18()
        {
            // Rom starts at 0, the value the layout uses for a slot with no sensor bound.
            Rom = new DallasRomId(0);
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            byte[] rom = new byte[8];
            // Little-endian puts the low byte first. For example, 0x0102030405060708 becomes the
            // bytes 08 07 06 05 04 03 02 01.
            Mem.PutByte64(rom, 0, Rom.Value64, Endianess.Little);
            list.AddBufferLimited(rom, 8);
            list.AddByte8(Present);
            list.AddFloat(Tmp);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // The first 32-bit read is the low half and the second the high half. For example,
            // romLo = 0x05060708 and romHi = 0x01020304 combine to 0x0102030405060708.
            ulong romLo = list.GetByte32();
            ulong romHi = list.GetByte32();
            Rom = new DallasRomId(romLo | (romHi << 32));
            Present = list.GetByte8();
            Tmp = list.GetFloat();
        }
    }
}
