/*
 * Tree node for a device's diagnostics group: the constructor sets its icon and header and
 * subscribes to selection events, and the handlers pass the selection state to the model's tree
 * structure.
 */
using SharpLib;
using System.Windows;

namespace DriveConfigurator {
    public class DeviceTreeItemDiagnostics : DeviceTreeItem {
        const string IMAGE_DIAGNOSTICS = @"Source\Controls\DeviceTree\Images\device.group.ico";

        #region Constructor

        public DeviceTreeItemDiagnostics(MirevelDeviceModel model)
            :base(DeviceTreeItemTyp.Diagnostics, model) {
            Node.Icon = ResourcesWpf.LoadImage(IMAGE_DIAGNOSTICS).Source;
            Node.Header = " Диагностика ";
            Node.Selected += Node_Selected;
            Node.Unselected += Node_Unselected;
        }

        #endregion Constructor

        #region Event handlers

        private void Node_Selected(object sender, RoutedEventArgs e) {
            Model.TreeStructure.DiagnosticsSelectedChange(true);

            // Marking it handled stops the bubbling Selected event here, so ancestor tree items'
            // handlers do not also fire for this node.
            e.Handled = true;
        }

        private void Node_Unselected(object sender, RoutedEventArgs e) {
            Model.TreeStructure.DiagnosticsSelectedChange(false);

            e.Handled = true;
        }

        #endregion Event handlers
    }
}
