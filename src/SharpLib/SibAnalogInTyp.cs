using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Аналоговый вход терминала: внутренний или один из внешних (A..D); External - внешний без выбора канала
    /// </summary>
    public enum SibAnalogInTyp
    {
        [Description("Внутренний")]
        Internal = 0,
        [Description("Внешний")]
        External = 1,
        [Description("Внешний A")]
        ExternalA = 2,
        [Description("Внешний B")]
        ExternalB = 3,
        [Description("Внешний C")]
        ExternalC = 4,
        [Description("Внешний D")]
        ExternalD = 5
    }
}
