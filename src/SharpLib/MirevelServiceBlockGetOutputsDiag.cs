namespace SharpLib
{
    /// <summary>
    /// Запрос состояния выходов у модуля (MirevelServiceBlockGetDiag)
    /// </summary>
    public class MirevelServiceBlockGetOutputsDiag : MirevelServiceBlockGetDiag
    {
        public MirevelServiceBlockGetOutputsDiag(MirevelDiagBlockOutputs block)
            : base(MirevelServiceBlockTyp.GetOutputsDiag, block)
        {
        }
    }
}
