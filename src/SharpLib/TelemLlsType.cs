using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Параметр датчика уровня топлива (LLS), передаваемый в телеметрии
    /// </summary>
    public enum TelemLlsType
    {
        [Description("Нет")]
        None = 0,
        [Description("Уровень топлива")]
        FuelLevel = 1,
        [Description("Температура")]
        Temperature = 2
    }
}
