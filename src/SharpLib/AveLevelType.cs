using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Степень усреднения значения канала телеметрии; значение хранится в MirevelTelemChannel.Avg
    /// </summary>
    public enum AveLevelType
    {
        [Description("Нет")]
        Zero = 0,
        [Description("Слабое")]
        Low = 1,
        [Description("Среднее")]
        Middle = 2,
        [Description("Сильное")]
        High = 3
    }
}
