// Placeholders for types owned by another part of issue 10 (telemetry tabs); deleted at merge.
using System.Windows.Controls;

namespace SharpLib
{
    public partial class TelemFilterControl : UserControl
    {
        public MirevelDeviceModel Model { get; set; }
        public int TelemChannel { get; set; }
        public int InIndex { get; set; }
    }

    public partial class PowerTelemControl : UserControl
    {
        public MirevelDeviceModel Model { get; set; }
    }

    public partial class SensorsControl : UserControl
    {
        public MirevelDeviceModel Model { get; set; }
    }
}
