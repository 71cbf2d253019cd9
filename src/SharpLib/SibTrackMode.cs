using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Режим трекера: интервал записи по скорости (формула) или фиксированный интервал
    /// </summary>
    public enum SibTrackMode
    {
        [Description("По скорости")]
        Speed = 0,
        [Description("Фиксированный интервал")]
        Fixed = 1
    }
}
