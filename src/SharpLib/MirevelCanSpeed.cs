using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Скорость обмена по CAN-шине; значение - скорость в Кбит/с, хранится в DeviceBlockCan.CanBaudrate
    /// </summary>
    public enum MirevelCanSpeed : uint
    {
        [Description("125 Кбит/с")]
        Speed125 = 125,
        [Description("250 Кбит/с")]
        Speed250 = 250,
        [Description("500 Кбит/с")]
        Speed500 = 500,
        [Description("1000 Кбит/с")]
        Speed1000 = 1000
    }
}
