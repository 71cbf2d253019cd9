namespace SharpLib
{
    /// <summary>
    /// Состояние шлейфов: по байту на шлейф (0 - норма, иначе код нарушения).
    /// Раскладка (TOTAL_SIZE = SHLS_COUNT байт): ShlState[0..SHLS_COUNT-1].
    /// </summary>
    public class MirevelDiagBlockShls : MirevelDiagBlockBase
    {
        /// <summary>
        /// Наибольшее число шлейфов в блоке; у модуля с меньшим числом шлейфов лишние равны 0
        /// </summary>
        public const int SHLS_COUNT = 16;
        public const int TOTAL_SIZE = SHLS_COUNT;

        private byte[] _shlState;

        public byte[] ShlState
        {
            get { return _shlState; }
            set { _shlState = value; }
        }

        public MirevelDiagBlockShls()
            : base(MirevelDiagBlockTyp.Shls)
        {
            ShlState = new byte[SHLS_COUNT];
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(ShlState, SHLS_COUNT);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            ShlState = list.GetBuffer(SHLS_COUNT);
            return true;
        }
    }
}
