using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Канал телеметрии первого типа; значение - индекс фильтра в DeviceBlockSibTelem.Filter
    /// </summary>
    public enum TelemType
    {
        [Description("Температура")]
        Temperature = 0,
        [Description("Напряжение внешнего питания")]
        ExtPowerVoltage = 1,
        [Description("Аналоговый вход")]
        AnalogIn = 2
    }
}
