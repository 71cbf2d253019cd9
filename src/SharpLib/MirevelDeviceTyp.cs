/*
 * Lists device types by the numeric code a device reports, with the display name of each in a
 * Description attribute. MirevelDevices.GetDesc reads that name through ToText, and GetTyp maps a
 * name back by scanning every value. The names must therefore stay unique and unchanged: renaming
 * one makes a stored name resolve to Unknow, and with a duplicate GetTyp returns the one
 * Enum.GetValues yields first. Changing a number changes which type a reported code maps to.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тип устройства; номер значения - код типа, который сообщает устройство
    /// </summary>
    public enum MirevelDeviceTyp
    {
        /// <summary>
        /// Code 0 is the default for an unset field. GetTyp also returns this value when no
        /// Description matches the name.
        /// </summary>
        [Description("Неизвестное устройство")]
        Unknow = 0,
        [Description("Mirag DT-01")]
        Mirag_DT_01 = 1,
        [Description("Mirag DT-02")]
        Mirag_DT_02 = 2,
        [Description("Mirag DT-03")]
        Mirag_DT_03 = 3,
        [Description("Mirag T4-02")]
        Mirag_T4_02 = 4,
        [Description("Mirag T4-03")]
        Mirag_T4_03 = 5,
        [Description("Mirag T4-04")]
        Mirag_T4_04 = 6,
        [Description("Mirag A4-02")]
        Mirag_A4_02 = 7,
        [Description("Mirag A4-04")]
        Mirag_A4_04 = 8,
        [Description("Mirag AX4-01")]
        Mirag_AX4_01 = 9,
        [Description("Mirag AXR-01")]
        Mirag_AXR_01 = 10,
        [Description("Mirag M4-03")]
        Mirag_M4_03 = 11,
        [Description("Mirag M8-03")]
        Mirag_M8_03 = 12,
        [Description("Mirag M8-04")]
        Mirag_M8_04 = 13,
        /// <summary>
        /// MirevelDeviceDiag creates a second modem block only for this value.
        /// </summary>
        [Description("Mirag M8-10")]
        Mirag_M8_10 = 14,
        [Description("Mirag M8-11")]
        Mirag_M8_11 = 15,
        [Description("Mirag S4")]
        Mirag_S4 = 16,
        [Description("Mirag SD-02")]
        Mirag_SD_02 = 17,
        [Description("Mirag GE-iX-01")]
        Mirag_GE_iX_01 = 18,
        [Description("Mirag GE-X8-01")]
        Mirag_GE_X8_01 = 19,
        [Description("Mirag GE-RX4-01")]
        Mirag_GE_RX4_01 = 20,
        [Description("Mirag GE-RX4-02")]
        Mirag_GE_RX4_02 = 21,
        [Description("Mirag GET-01")]
        Mirag_GET_01 = 22,
        [Description("Mirag iT-01")]
        Mirag_iT_01 = 23,
        [Description("Mirag KD-04")]
        Mirag_KD_04 = 24,
        /// <summary>
        /// One of three types, with Stemax_TR_Pyronix and Stemax_TR_Astra, for which
        /// MirevelDeviceDiag reads all radio sensors as one block in RIELTA_PARTS parts.
        /// </summary>
        [Description("Mirag TR-433L")]
        Mirag_TR_433L = 25,
        [Description("SMKU 02-Prof")]
        SMKU_02_Prof = 26,
        [Description("SKP 08-02")]
        SKP_08_02 = 27,
        [Description("SKP 08-03")]
        SKP_08_03 = 28,
        [Description("SKP 12-01")]
        SKP_12_01 = 29,
        /// <summary>
        /// Codes 30 to 38 are exactly the cases for which MirevelDevices.IsSiberia returns true. A
        /// new Sibir type must be added to that switch as well.
        /// </summary>
        [Description("Sibir 100")]
        Sibir_100 = 30,
        [Description("Sibir Term-Unknown")]
        Sibir_Term_Unknown = 31,
        [Description("Sibir Term-Glonas")]
        Sibir_Term_Glonas = 32,
        [Description("Sibir Term-Wismo218")]
        Sibir_Term_Wismo218 = 33,
        [Description("Sibir Term-WM6615")]
        Sibir_Term_WM6615 = 34,
        [Description("Sibir Term-TR800")]
        Sibir_Term_TR800 = 35,
        [Description("Sibir Term-TM2")]
        Sibir_Term_TM2 = 36,
        [Description("Sibir Term-SIM300")]
        Sibir_Term_SIM300 = 37,
        [Description("Sibir Term-Flying")]
        Sibir_Term_Flying = 38,
        [Description("STEMAX ESP")]
        STEMAX_ESP = 39,
        [Description("STEMAX MX810")]
        STEMAX_MX810 = 40,
        [Description("STEMAX MX820")]
        STEMAX_MX820 = 41,
        [Description("STEMAX MX830")]
        STEMAX_MX830 = 42,
        [Description("STEMAX MX840")]
        STEMAX_MX840 = 43,
        [Description("STEMAX SX400")]
        STEMAX_SX400 = 44,
        [Description("STEMAX SX410")]
        STEMAX_SX410 = 45,
        [Description("STEMAX SX810")]
        STEMAX_SX810 = 46,
        [Description("STEMAX SX812")]
        STEMAX_SX812 = 47,
        [Description("STEMAX SX820")]
        STEMAX_SX820 = 48,
        [Description("STEMAX TX440")]
        STEMAX_TX440 = 49,
        [Description("STEMAX RX410")]
        STEMAX_RX410 = 50,
        [Description("STEMAX FX210")]
        STEMAX_FX210 = 51,
        [Description("STEMAX FX410")]
        STEMAX_FX410 = 52,
        [Description("STEMAX FX810")]
        STEMAX_FX810 = 53,
        [Description("Stemax RZE-Livi")]
        Stemax_RZE_Livi = 54,
        [Description("Stemax UPS122")]
        Stemax_UPS122 = 55,
        /// <summary>
        /// Besides its name, this value changes how MirevelDeviceDiag builds the radio-sensor
        /// blocks, as Mirag_TR_433L does.
        /// </summary>
        [Description("Stemax TR-Pyronix")]
        Stemax_TR_Pyronix = 56,
        [Description("Stemax TR-Astra")]
        Stemax_TR_Astra = 57,
        /// <summary>
        /// Highest code; a new type continues from here so that existing codes keep their meaning.
        /// </summary>
        [Description("LiviSmartHub")]
        LiviSmartHub = 58
    }
}
