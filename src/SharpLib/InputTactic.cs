using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тактика входа (блоки входов и тактики); значение передается в устройство одним байтом.
    /// 0 - вход не используется.
    /// </summary>
    public enum InputTactic
    {
        [Description("Не используется")]
        None = 0,
        [Description("Охранный")]
        Guard = 1,
        [Description("Цифровой")]
        Digital = 2,
        [Description("Нажатие на кнопку")]
        PressButton = 3,
        [Description("Зажигание")]
        Ignition = 4,
        [Description("Импульсный")]
        Pulse = 5,
        [Description("Режим обслуживания")]
        StaffMode = 6,
        [Description("Частотный")]
        Freq = 7,
        [Description("Скрытый выключатель")]
        Switcher = 8,
        [Description("Аналоговый")]
        Analog = 9
    }
}
