/*
 * Lists the notification channels with their on-screen text in Description attributes, each given
 * an explicit value from 0 to 10.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Канал оповещения (связи с пультом), который показывает вкладка оповещений
    /// </summary>
    public enum StiType
    {
        /// <summary>
        /// Unknown is 0, so it is also the value of a default StiType and of any field of this type
        /// that has not been set.
        /// </summary>
        [Description("Не определен")]
        Unknown = 0,
        [Description("GPRS (TCP/IP)")]
        TcpIp = 1,
        [Description("GPRS (TCP/IP), канал 2")]
        TcpIp2 = 2,
        [Description("TCP/IP")]
        TcpIpMars = 3,
        [Description("DATA (CSD)")]
        Data = 4,
        [Description("SMS")]
        Sms = 5,
        [Description("Голосовой канал")]
        Voice = 6,
        [Description("Ethernet")]
        Ethernet = 7,
        [Description("Ethernet/Wi-Fi")]
        EthernetWifi = 8,
        [Description("Телефонная линия")]
        Telecom = 9,
        [Description("Транзит")]
        Tranzit = 10
    }
}
