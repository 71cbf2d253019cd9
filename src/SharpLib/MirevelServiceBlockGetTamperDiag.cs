namespace SharpLib
{
    /// <summary>
    /// Запрос состояния тампера у модуля (MirevelServiceBlockGetDiag)
    /// </summary>
    public class MirevelServiceBlockGetTamperDiag : MirevelServiceBlockGetDiag
    {
        public MirevelServiceBlockGetTamperDiag(MirevelDiagBlockTamper block)
            : base(MirevelServiceBlockTyp.GetTamperDiag, block)
        {
        }
    }
}
