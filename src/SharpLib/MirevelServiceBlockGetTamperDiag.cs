namespace SharpLib
{
    /// <summary>
    /// Запрос состояния тампера у модуля, который отдает диагностику только сервисным запросом.
    /// Запрос (1 байт) - код диагностического блока (MirevelDiagBlockTyp.Tamper); ответ - байты
    /// этого блока в его раскладке, они разбираются в блок, переданный в конструктор.
    /// </summary>
    public class MirevelServiceBlockGetTamperDiag : MirevelServiceBlockBase
    {
        private MirevelDiagBlockTamper _block;

        public MirevelServiceBlockGetTamperDiag(MirevelDiagBlockTamper block)
            : base(MirevelServiceBlockTyp.GetTamperDiag)
        {
            _block = block;
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8((byte)_block.Typ);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            return _block.Write(buffer);
        }
    }
}
