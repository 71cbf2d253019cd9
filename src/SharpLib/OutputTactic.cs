using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тактика выхода; значение передается в устройство одним байтом (0..255).
    /// Unknow - тактика не задана.
    /// </summary>
    public enum OutputTactic
    {
        [Description("Не задана")]
        Unknow = 0,
        [Description("Дистанционное управление")]
        Remote = 1,
        [Description("Сирена")]
        SibirSiren = 2,
        [Description("Блокировка зажигания")]
        SibirIgnition = 3,
        [Description("Блокировка бензонасоса")]
        SibirPump = 4,
        [Description("Замки дверей")]
        SibirDoors = 5,
        [Description("Индикация режима")]
        SibirMode = 6
    }
}
