/*
 * Names the calibration table a telemetry channel uses, and its Description texts can be shown
 * through Attributes.ToText.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа. Значение хранится в MirevelTelemChannel.IndexTransformTable:
    /// 0 - канал без таблицы, 1..10 - таблицы блоков DeviceBlockSibCalib2_0..DeviceBlockSibCalib2_9.
    /// </summary>
    public enum Calib2Type
    {
        /// <summary>
        /// Zero means the channel has no table. The numeric values are what gets stored, so
        /// changing them would point stored channels at different tables.
        /// </summary>
        [Description("Не используется")]
        Unknow = 0,
        [Description("Таблица 1")]
        Table1 = 1,
        [Description("Таблица 2")]
        Table2 = 2,
        [Description("Таблица 3")]
        Table3 = 3,
        [Description("Таблица 4")]
        Table4 = 4,
        [Description("Таблица 5")]
        Table5 = 5,
        [Description("Таблица 6")]
        Table6 = 6,
        [Description("Таблица 7")]
        Table7 = 7,
        [Description("Таблица 8")]
        Table8 = 8,
        [Description("Таблица 9")]
        Table9 = 9,
        [Description("Таблица 10")]
        Table10 = 10
    }
}
