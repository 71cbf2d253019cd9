// Placeholder for a type owned by the calibration part (SibCalib2.Control); deleted at merge.
using System.Windows.Controls;
using SharpLib;

namespace DriveConfigurator
{
    public partial class SibCalib2Control : UserControl
    {
        public MirevelDeviceModel Model { get; set; }
    }
}
