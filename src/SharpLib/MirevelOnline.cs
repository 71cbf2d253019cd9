using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Доступность устройства по каналу связи (сервер или USB)
    /// </summary>
    public enum MirevelOnline
    {
        [Description("Не в сети")]
        Offline,
        [Description("Известно серверу")]
        Exist,
        [Description("В сети")]
        Online,
        [Description("Подключено по USB")]
        Usb
    }
}
