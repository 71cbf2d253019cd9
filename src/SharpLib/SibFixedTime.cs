/*
 * Fixed track-point recording intervals, stored as ushort seconds, each with a Russian display
 * text in its Description attribute.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Фиксированный интервал записи точек трека, с (значение FixedTime блоков трека)
    /// </summary>
    public enum SibFixedTime : ushort
    {
        [Description("5 с")]
        Sec5 = 5,
        [Description("10 с")]
        Sec10 = 10,
        [Description("15 с")]
        Sec15 = 15,
        [Description("20 с")]
        Sec20 = 20,
        [Description("30 с")]
        Sec30 = 30,
        /// <summary>
        /// From here the names count minutes, but values stay in seconds: Min1 is 60, Min10 is 600.
        /// </summary>
        [Description("1 мин")]
        Min1 = 60,
        [Description("2 мин")]
        Min2 = 120,
        [Description("5 мин")]
        Min5 = 300,
        [Description("10 мин")]
        Min10 = 600
    }
}
