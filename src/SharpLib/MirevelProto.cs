using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Радиопротокол беспроводных извещателей
    /// </summary>
    public enum MirevelProto
    {
        [Description("Риэлта")]
        Rielta = 0,
        [Description("Livi")]
        Livi = 1
    }
}
