using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Взаимодействие терминала со штатной сигнализацией (байт DeviceBlockRcd.SlaveMode)
    /// </summary>
    public enum SibirMasterTactic2
    {
        [Description("Независимый")]
        Independent = 0,
        [Description("Совместный")]
        United = 1
    }
}
