/*
 * Tree node for a device's interfaces group: the constructor sets its icon and header and
 * subscribes to selection events, and the handlers report each selection change to the model's
 * tree structure.
 */
using SharpLib;
using System.Windows;

namespace DriveConfigurator {
    public class DeviceTreeItemIfaces :DeviceTreeItem {
        const string IMAGE_IFACES = @"Source\Controls\DeviceTree\Images\device.rcd.ico";

        #region Constructor

        public DeviceTreeItemIfaces(MirevelDeviceModel model)
            :base(DeviceTreeItemTyp.Ifaces, model) {
            Node.Icon = ResourcesWpf.LoadImage(IMAGE_IFACES).Source;
            Node.Header = " Интерфейсы ";
            Node.Selected += Node_Selected;
            Node.Unselected += Node_Unselected;
        }

        #endregion Constructor

        #region Event handlers

        private void Node_Selected(object sender, RoutedEventArgs e) {
            Model.TreeStructure.IfacesSelectedChange(true);

            // Marking it handled stops the bubbling event here, so ancestor tree items do not
            // react to this node's selection.
            e.Handled = true;
        }

        private void Node_Unselected(object sender, RoutedEventArgs e) {
            Model.TreeStructure.IfacesSelectedChange(false);

            e.Handled = true;
        }

        #endregion Event handlers
    }
}
