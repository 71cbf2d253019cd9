/*
 * Lists the channels for connecting to a device, each with a Description attribute holding its
 * display text. Unknow comes first, so it is 0 and the enum's default.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Канал подключения к устройству
    /// </summary>
    public enum DeviceConnectTyp
    {
        [Description("Не задан")]
        Unknow,
        [Description("Автоматически")]
        Auto,
        [Description("COM порт (RS-232)")]
        Rs232,
        [Description("USB")]
        Usb,
        [Description("DATA модем")]
        Data,
        [Description("Сервер")]
        PcnDrive,
        [Description("Сервер (модуль связи)")]
        Pcn,
        [Description("Web")]
        Wia,
        [Description("TCP/IP")]
        Tcp,
        [Description("GPRS (входящее соединение)")]
        GprsIncoming
    }
}
