using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тип шлейфа; номер значения - код типа в блоке шлейфов
    /// </summary>
    public enum MirevelShlTyp
    {
        [Description("Нет")]
        None = 0,
        [Description("Охранный")]
        Default = 1,
        [Description("Пожарный")]
        Fire = 2,
        [Description("Пожарный (ПЦН)")]
        FirePcn = 3,
        [Description("Технологический")]
        Tech = 4
    }
}
