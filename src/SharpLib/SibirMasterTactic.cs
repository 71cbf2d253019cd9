using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Режим охраны блока тактики (DeviceBlockSibTactic.MasterTactic)
    /// </summary>
    public enum SibirMasterTactic
    {
        [Description("Совместно со штатной сигнализацией")]
        StuffOnly = 0,
        [Description("Самостоятельная охрана")]
        SibirOnly = 1
    }
}
