namespace SharpLib
{
    /// <summary>
    /// Координата (широта или долгота) в виде NMEA ddmm.mmmm, умноженном на 10000: например,
    /// 55451234 - это 55° 45.1234'. Int32, TOTAL_SIZE = 4 байта.
    /// </summary>
    public class MirevelDiagCoord
    {
        public const int TOTAL_SIZE = 4;

        private int _x;

        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte32((uint)X);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            X = (int)list.GetByte32();
        }
    }
}
