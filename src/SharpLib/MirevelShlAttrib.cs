/*
 * Names the eight flag bits of a loop's attribute byte, one bit per value from 0x01 to 0x80.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Признаки (флаги) шлейфа; значение - бит в байте признаков шлейфа
    /// </summary>
    public enum MirevelShlAttrib
    {
        /// <summary>
        /// Flags combine with OR, for example Alarm | Always = 0x09.
        /// </summary>
        [Description("Тревожный")]
        Alarm = 0x01,
        [Description("Задержка на вход/выход")]
        Pause = 0x02,
        [Description("Автовзятие")]
        Auto = 0x04,
        [Description("Круглосуточный")]
        Always = 0x08,
        [Description("Инверсия")]
        Invert = 0x10,
        [Description("Тихая тревога")]
        Quiet = 0x20,
        [Description("Ночной")]
        Night = 0x40,
        [Description("По расписанию")]
        Sched = 0x80
    }
}
