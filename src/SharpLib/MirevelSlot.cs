/*
 * Expansion module kinds for a controller slot, each with a Description text; None, value 0, marks
 * an empty slot.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Модуль расширения, устанавливаемый в слот контроллера
    /// </summary>
    public enum MirevelSlot
    {
        [Description("Нет")]
        None = 0,
        [Description("Altonika")]
        Altonika = 1,
        [Description("ET-01")]
        ET_01 = 2,
        [Description("Leonard")]
        Leonard = 3,
        [Description("Стрелец")]
        Strelec = 4
    }
}
