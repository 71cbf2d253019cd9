/*
 * Same scheme as InputDuration with its own steps: 20 ms in place of 30 ms, no 300 ms, and an
 * extra 10 s. Each value is in milliseconds as a ushort.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Длительность фильтрации входа блока входов (DeviceBlockIn.InTime), мс
    /// </summary>
    public enum InputDuration2 : ushort
    {
        [Description("10 мс")]
        Ms10 = 10,
        [Description("20 мс")]
        Ms20 = 20,
        [Description("50 мс")]
        Ms50 = 50,
        [Description("100 мс")]
        Ms100 = 100,
        [Description("200 мс")]
        Ms200 = 200,
        [Description("500 мс")]
        Ms500 = 500,
        [Description("1 с")]
        Ms1000 = 1000,
        [Description("2 с")]
        Ms2000 = 2000,
        [Description("5 с")]
        Ms5000 = 5000,
        [Description("10 с")]
        Ms10000 = 10000
    }
}
