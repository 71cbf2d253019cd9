using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Реакция выхода на тревогу (шлейфа или кнопки); значение передается одним байтом
    /// </summary>
    public enum OutputReaction
    {
        [Description("Нет")]
        No = 0,
        [Description("Включение")]
        Act = 1,
        [Description("Имитация неисправности")]
        Imitate = 2
    }
}
