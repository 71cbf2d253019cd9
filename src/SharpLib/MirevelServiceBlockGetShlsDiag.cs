namespace SharpLib
{
    /// <summary>
    /// Запрос состояния шлейфов у модуля, который отдает диагностику только сервисным запросом.
    /// Запрос (1 байт) - код диагностического блока (MirevelDiagBlockTyp.Shls); ответ - байты
    /// этого блока в его раскладке, они разбираются в блок, переданный в конструктор.
    /// </summary>
    public class MirevelServiceBlockGetShlsDiag : MirevelServiceBlockBase
    {
        private MirevelDiagBlockShls _block;

        public MirevelServiceBlockGetShlsDiag(MirevelDiagBlockShls block)
            : base(MirevelServiceBlockTyp.GetShlsDiag)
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
