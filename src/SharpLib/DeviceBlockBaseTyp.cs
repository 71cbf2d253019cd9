using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тип блока конфигурации; номер значения - код блока в протоколе обмена с устройством
    /// </summary>
    public enum DeviceBlockBaseTyp
    {
        /// <summary>
        /// Each value is the block code used in exchange with the device. Renumbering or reusing a
        /// code breaks compatibility with devices.
        /// </summary>
        [Description("Версия")]
        Version = 1,
        [Description("Серийный номер")]
        Sn = 2,
        [Description("Пароль связи")]
        Pass = 3,
        /// <summary>
        /// The variants with the Mars suffix are separate blocks with their own codes, not flags on
        /// the base block.
        /// </summary>
        [Description("Пароль связи (расширенные)")]
        PassMars = 4,
        [Description("Уровни журналов")]
        Log = 5,
        [Description("Основные параметры")]
        Sti = 6,
        [Description("Шлейфы")]
        Shls = 7,
        [Description("Выходы")]
        Outputs = 8,
        [Description("Выходы удаленные")]
        Outputs2Remote = 9,
        [Description("Реле")]
        Relays = 10,
        [Description("Пульты")]
        Rcd = 11,
        [Description("Пульты (расширенные)")]
        RcdMars = 12,
        [Description("Входы")]
        Ins = 13,
        [Description("Сообщения")]
        Mi = 14,
        [Description("Сообщения (расширенные)")]
        MiMars = 15,
        [Description("Ключи")]
        Keys = 16,
        [Description("Ключи (расширенные)")]
        KeysMars = 17,
        [Description("Термодатчики")]
        Dallas = 18,
        [Description("Тампер")]
        Tamper = 19,
        [Description("Интерфейс RS-485")]
        Rs485 = 20,
        [Description("Серверы")]
        Dns = 21,
        [Description("SMS")]
        Sms = 22,
        [Description("EGTS")]
        Egts = 23,
        [Description("Тактика")]
        SibTactic = 24,
        [Description("Телеметрия")]
        SibTelem = 25,
        [Description("Фильтры телеметрии")]
        SibTelem2 = 26,
        [Description("Каналы телеметрии")]
        SibTelem2Channels = 27,
        [Description("События телеметрии")]
        SibTelemEvents = 28,
        [Description("Датчики уровня топлива")]
        SibLls = 29,
        [Description("Трек")]
        SibTrack = 30,
        [Description("Трек 2")]
        SibTrack2 = 31,
        /// <summary>
        /// Code = 32 + 4 * table + part. For example, table 3, part 2 gives 32 + 12 + 2 = 46.
        /// Tables 0..4 take codes 32..51 without gaps.
        /// </summary>
        [Description("Калибровка, таблица 0, часть 0")]
        SibCalib_0_0 = 32,
        [Description("Калибровка, таблица 0, часть 1")]
        SibCalib_0_1 = 33,
        [Description("Калибровка, таблица 0, часть 2")]
        SibCalib_0_2 = 34,
        [Description("Калибровка, таблица 0, часть 3")]
        SibCalib_0_3 = 35,
        [Description("Калибровка, таблица 1, часть 0")]
        SibCalib_1_0 = 36,
        [Description("Калибровка, таблица 1, часть 1")]
        SibCalib_1_1 = 37,
        [Description("Калибровка, таблица 1, часть 2")]
        SibCalib_1_2 = 38,
        [Description("Калибровка, таблица 1, часть 3")]
        SibCalib_1_3 = 39,
        [Description("Калибровка, таблица 2, часть 0")]
        SibCalib_2_0 = 40,
        [Description("Калибровка, таблица 2, часть 1")]
        SibCalib_2_1 = 41,
        [Description("Калибровка, таблица 2, часть 2")]
        SibCalib_2_2 = 42,
        [Description("Калибровка, таблица 2, часть 3")]
        SibCalib_2_3 = 43,
        [Description("Калибровка, таблица 3, часть 0")]
        SibCalib_3_0 = 44,
        [Description("Калибровка, таблица 3, часть 1")]
        SibCalib_3_1 = 45,
        [Description("Калибровка, таблица 3, часть 2")]
        SibCalib_3_2 = 46,
        [Description("Калибровка, таблица 3, часть 3")]
        SibCalib_3_3 = 47,
        [Description("Калибровка, таблица 4, часть 0")]
        SibCalib_4_0 = 48,
        [Description("Калибровка, таблица 4, часть 1")]
        SibCalib_4_1 = 49,
        [Description("Калибровка, таблица 4, часть 2")]
        SibCalib_4_2 = 50,
        [Description("Калибровка, таблица 4, часть 3")]
        SibCalib_4_3 = 51,
        /// <summary>
        /// Code = 52 + N, and the description numbers the table N + 1. This is the same numbering
        /// as Calib2Type, so Table10 maps to SibCalib2_9 (61).
        /// </summary>
        [Description("Калибровка 2, таблица 1")]
        SibCalib2_0 = 52,
        [Description("Калибровка 2, таблица 2")]
        SibCalib2_1 = 53,
        [Description("Калибровка 2, таблица 3")]
        SibCalib2_2 = 54,
        [Description("Калибровка 2, таблица 4")]
        SibCalib2_3 = 55,
        [Description("Калибровка 2, таблица 5")]
        SibCalib2_4 = 56,
        [Description("Калибровка 2, таблица 6")]
        SibCalib2_5 = 57,
        [Description("Калибровка 2, таблица 7")]
        SibCalib2_6 = 58,
        [Description("Калибровка 2, таблица 8")]
        SibCalib2_7 = 59,
        [Description("Калибровка 2, таблица 9")]
        SibCalib2_8 = 60,
        [Description("Калибровка 2, таблица 10")]
        SibCalib2_9 = 61,
        [Description("Голосовая связь")]
        Voice = 62,
        [Description("Канал данных")]
        Data = 63,
        [Description("CAN")]
        Can = 64,
        [Description("CAN-журнал")]
        Canlog = 65,
        [Description("Bluetooth")]
        Bluetooth = 66
    }
}
