namespace SharpLib
{
    /// <summary>
    /// Запрос последнего ключа Touch Memory, прочитанного модулем.
    /// Запрос без данных; ответ (ANSWER_SIZE = 8 байт) - код ключа Key; все байты 255 - ключ не
    /// прикладывали.
    /// </summary>
    public class MirevelServiceBlockGetTm2 : MirevelServiceBlockBase
    {
        public const int ANSWER_SIZE = MirevelDiagTmKey.TOTAL_SIZE;

        private MirevelDiagTmKey _key;

        public MirevelDiagTmKey Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public MirevelServiceBlockGetTm2()
            : base(MirevelServiceBlockTyp.GetTm2)
        {
            Key = new MirevelDiagTmKey();
        }

        protected override byte[] OnRead()
        {
            return new byte[0];
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < ANSWER_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            Key.Buffer = list.GetBuffer(MirevelDiagTmKey.TOTAL_SIZE);
            return true;
        }
    }
}
