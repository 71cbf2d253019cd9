using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тип сервисного блока (запрос с ответом); номер значения - код запроса в протоколе обмена
    /// с устройством
    /// </summary>
    public enum MirevelServiceBlockTyp : byte
    {
        [Description("Чтение ключа ТМ")]
        GetTm2 = 1,
        [Description("Состояние тампера")]
        GetTamperDiag = 2,
        [Description("Состояние шлейфов")]
        GetShlsDiag = 3,
        [Description("Состояние выходов")]
        GetOutputsDiag = 4
    }
}
