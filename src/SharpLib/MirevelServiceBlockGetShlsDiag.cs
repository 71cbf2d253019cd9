namespace SharpLib
{
    /// <summary>
    /// Запрос состояния шлейфов у модуля (MirevelServiceBlockGetDiag)
    /// </summary>
    public class MirevelServiceBlockGetShlsDiag : MirevelServiceBlockGetDiag
    {
        public MirevelServiceBlockGetShlsDiag(MirevelDiagBlockShls block)
            : base(MirevelServiceBlockTyp.GetShlsDiag, block)
        {
        }
    }
}
