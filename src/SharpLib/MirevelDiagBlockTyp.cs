/*
 * Lists the diagnostic block kinds the device reports as byte codes 1 through 22, each with a
 * Description label for display. Diagnostic blocks pass their value to the base constructor, and
 * MirevelServiceBlockGetDiag sends it as the single request byte. The byte backing lets a value be
 * cast to that one protocol byte directly.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тип диагностического блока; номер значения - код блока в протоколе обмена с устройством
    /// </summary>
    public enum MirevelDiagBlockTyp : byte
    {
        /// <summary>
        /// No member is defined for 0. Casting an unlisted byte still yields an enum value, but not
        /// a named one.
        /// </summary>
        [Description("Модем 1")]
        Modem1 = 1,
        [Description("Модем 2")]
        Modem2 = 2,
        [Description("Баланс SIM")]
        Balance = 3,
        [Description("Соединение с сервером")]
        StiSrv = 4,
        [Description("GPS/ГЛОНАСС")]
        Navigate = 5,
        [Description("Состояние охраны")]
        Rcd = 6,
        [Description("Тампер")]
        Tamper = 7,
        [Description("Шлейфы")]
        Shls = 8,
        [Description("Выходы")]
        Outputs = 9,
        [Description("Входы")]
        Ins = 10,
        [Description("Источники питания")]
        Power = 11,
        [Description("Внутренний термодатчик")]
        Temp = 12,
        [Description("Внешние термодатчики")]
        ExDs18 = 13,
        [Description("Датчики уровня топлива")]
        Lls = 14,
        [Description("Bluetooth")]
        Bluetooth = 15,
        [Description("CAN-шина")]
        Can = 16,
        [Description("CAN-LOG")]
        Canlog = 17,
        [Description("Считыватель ключей ТМ")]
        Touch = 18,
        /// <summary>
        /// Radio sensors use four consecutive codes, 19 through 22, labelled 1 to 4. The first name
        /// carries no number suffix.
        /// </summary>
        [Description("Радиодатчики 1")]
        Rielta = 19,
        [Description("Радиодатчики 2")]
        Rielta2 = 20,
        [Description("Радиодатчики 3")]
        Rielta3 = 21,
        [Description("Радиодатчики 4")]
        Rielta4 = 22
    }
}
