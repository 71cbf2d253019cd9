/*
 * Lists refined loop or detector kinds as codes 0 through 9, each with a Description label for
 * display.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Уточненный тип шлейфа или извещателя
    /// </summary>
    public enum MirevelShlTypDetailed
    {
        /// <summary>
        /// 0 is the enum's default value, so an unset field reads as Unknow.
        /// </summary>
        [Description("Не определен")]
        Unknow = 0,
        [Description("Охранный")]
        Guard = 1,
        [Description("Пожарный")]
        Fire = 2,
        [Description("Тревожная кнопка")]
        Kts = 3,
        [Description("Протечка воды")]
        WaterLeaks = 4,
        [Description("Утечка газа")]
        GasLeaks = 5,
        [Description("Без параметров")]
        NoParameters = 6,
        [Description("Ретранслятор с АКБ")]
        RtrWithAkb = 7,
        [Description("Датчик температуры")]
        TempSensor = 8,
        [Description("Радиобрелок (RFID)")]
        RadioRfid = 9
    }
}
