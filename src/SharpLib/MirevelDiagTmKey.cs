namespace SharpLib
{
    /// <summary>
    /// Код ключа Touch Memory, прочитанный считывателем: 8 байт (TOTAL_SIZE) в порядке,
    /// в котором их передает устройство
    /// </summary>
    public class MirevelDiagTmKey
    {
        public const int TOTAL_SIZE = 8;

        private byte[] _buffer;

        public byte[] Buffer
        {
            get { return _buffer; }
            set { _buffer = value; }
        }

        public MirevelDiagTmKey()
        {
            Buffer = new byte[TOTAL_SIZE];
        }
    }
}
