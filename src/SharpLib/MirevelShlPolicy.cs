/*
 * Lists the fire loop algorithms as codes 0 to 3, each with a Description label.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Алгоритм пожарного шлейфа
    /// </summary>
    public enum MirevelShlPolicy
    {
        [Description("Обычный")]
        Normal = 0,
        [Description("Один извещатель")]
        One = 1,
        [Description("Один дымовой")]
        OneSmoke = 2,
        [Description("Два тепловых")]
        TwoHot = 3
    }
}
