using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Режим работы выхода, хранится в DeviceBlockOutput.DelaySec. Значения - особые отметки
    /// задержки (см. DeviceBlockOutput.TimeToFactors), а не время.
    /// </summary>
    public enum OutputRegime : uint
    {
        [Description("Постоянно")]
        Forever = 0xFFFFFFFF,
        [Description("Импульсы 0,5 с / 0,5 с")]
        Pulse_05_05 = 0xFFFFFFFE
    }
}
