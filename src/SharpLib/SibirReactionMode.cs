using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Режим блокировки по тревоге (охранного шлейфа или КТС) блока тактики
    /// </summary>
    public enum SibirReactionMode
    {
        [Description("Не используется")]
        NotUse = 0,
        [Description("С прерыванием")]
        WithInterrupt = 1,
        [Description("Непрерывно")]
        Continious = 2
    }
}
