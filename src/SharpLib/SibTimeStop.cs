using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Интервал записи точек трека на стоянке, с (значение TimeStop блоков трека)
    /// </summary>
    public enum SibTimeStop : ushort
    {
        [Description("1 мин")]
        Min1 = 60,
        [Description("5 мин")]
        Min5 = 300,
        [Description("10 мин")]
        Min10 = 600,
        [Description("15 мин")]
        Min15 = 900,
        [Description("30 мин")]
        Min30 = 1800,
        [Description("1 ч")]
        Hour1 = 3600,
        [Description("2 ч")]
        Hour2 = 7200,
        [Description("6 ч")]
        Hour6 = 21600
    }
}
