using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Уровень сервисных записей модуля устройства; номер значения - код уровня в блоке LOG
    /// </summary>
    public enum MirevelDeviceLogLevel : byte
    {
        [Description("Выкл.")]
        Off = 0,
        [Description("Ошибки")]
        Error = 1,
        [Description("Предупреждения")]
        Warning = 2,
        [Description("Информация")]
        Info = 3,
        [Description("Отладка")]
        Debug = 4,
        [Description("Максимальный")]
        Max = 5
    }
}
