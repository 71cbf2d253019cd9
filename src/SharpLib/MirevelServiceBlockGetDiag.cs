namespace SharpLib
{
    /// <summary>
    /// Запрос диагностики у модуля, который отдает ее только сервисным запросом. Запрос (1 байт) -
    /// код диагностического блока; ответ - байты этого блока в его раскладке, они разбираются в
    /// блок, переданный в конструктор.
    /// </summary>
    public abstract class MirevelServiceBlockGetDiag : MirevelServiceBlockBase
    {
        private MirevelDiagBlockBase _block;

        protected MirevelServiceBlockGetDiag(MirevelServiceBlockTyp typ, MirevelDiagBlockBase block)
            : base(typ)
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
