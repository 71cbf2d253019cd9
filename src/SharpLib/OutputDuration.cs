/*
 * Lists the fixed on-times a tactic output may take, stored as ushort tenths of a second, each
 * paired through a Description attribute with the text shown for it.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Длительность включения выхода блока тактики (DeviceBlockSibTacticOut.Time), десятые доли
    /// секунды; 0 - включен постоянно
    /// </summary>
    public enum OutputDuration : ushort
    {
        [Description("Постоянно")]
        Forever = 0,
        [Description("0,5 с")]
        Sec05 = 5,
        [Description("1 с")]
        Sec1 = 10,
        [Description("2 с")]
        Sec2 = 20,
        [Description("3 с")]
        Sec3 = 30,
        [Description("5 с")]
        Sec5 = 50,
        [Description("10 с")]
        Sec10 = 100,
        [Description("30 с")]
        Sec30 = 300,
        /// <summary>
        /// 600 tenths of a second is 60 seconds, hence one minute.
        /// </summary>
        [Description("1 мин")]
        Min1 = 600
    }
}
