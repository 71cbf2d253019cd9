/*
 * Packs one power source's voltage as a single float through Buffer, which serializes U on get and
 * parses it on set.
 */
namespace SharpLib
{
    /// <summary>
    /// Один источник питания: напряжение U, В (float, TOTAL_SIZE = 4 байта)
    /// </summary>
    public class MirevelDiagPower
    {
        public const int TOTAL_SIZE = 4;

        private float _u;

        public float U
        {
            get { return _u; }
            set { _u = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddFloat(U);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Only the first float is read, and any further bytes are ignored.
            U = list.GetFloat();
        }
    }
}
