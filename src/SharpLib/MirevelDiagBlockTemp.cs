/*
 * Serializes the device's internal temperature reading as the Temp diagnostic block: OnRead packs
 * Tmp as one float, and OnWrite fills Tmp from a received buffer.
 */
namespace SharpLib
{
    /// <summary>
    /// Внутренний термодатчик устройства.
    /// Раскладка (TOTAL_SIZE = 4 байта): Tmp (float, 4), °C.
    /// </summary>
    public class MirevelDiagBlockTemp : MirevelDiagBlockBase
    {
        public const int TOTAL_SIZE = 4;

        private float _tmp;

        public float Tmp
        {
            get { return _tmp; }
            set { _tmp = value; }
        }

        public MirevelDiagBlockTemp()
            : base(MirevelDiagBlockTyp.Temp)
        {
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddFloat(Tmp);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A buffer shorter than 4 bytes returns false and leaves Tmp unchanged. Any bytes
            // after the first float are ignored.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            Tmp = list.GetFloat();
            return true;
        }
    }
}
