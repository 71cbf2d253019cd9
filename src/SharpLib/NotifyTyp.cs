using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Чьи каналы оповещения показывает вкладка оповещений (NotifyControl)
    /// </summary>
    public enum NotifyTyp
    {
        [Description("Устройство")]
        Device = 0,
        [Description("Модуль")]
        Module = 1,
        [Description("Слот")]
        Slot = 2
    }
}
