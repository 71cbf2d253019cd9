using System.Collections.Generic;
using System.Windows.Controls;
using SharpLib;

namespace DriveConfigurator
{
    /// <summary>
    /// Дерево устройств главного окна: узел устройства, под ним модули в слотах терминала,
    /// интерфейсы и диагностика терминалов DT
    /// </summary>
    public class DeviceTreeControl : TreeView
    {
        private const string IMAGE_STI_OFFLINE = @"Source\Controls\DeviceTree\Images\device.offline.ico";
        private const string IMAGE_STI_ONLINE = @"Source\Controls\DeviceTree\Images\device.online.ico";

        /// <summary>
        /// Картинка устройства: в сети (по USB или через сервер) или нет
        /// </summary>
        public static string IconStiSelect(MirevelDeviceModel model)
        {
            if (model.OnlineUsb == MirevelOnline.Online || model.OnlineUsb == MirevelOnline.Usb || model.OnlinePcn == MirevelOnline.Online)
                return IMAGE_STI_ONLINE;
            return IMAGE_STI_OFFLINE;
        }

        /// <summary>
        /// Элемент дерева выбранного узла; null, если ничего не выбрано
        /// </summary>
        public DeviceTreeItem SelectedDeviceItem
        {
            get
            {
                TreeViewItemEx node = SelectedItem as TreeViewItemEx;
                return node == null ? null : node.Tag as DeviceTreeItem;
            }
        }

        /// <summary>
        /// Построить дерево заново по моделям; выбирается узел текущей модели, записанный в её
        /// TreeStructure до перестроения (модуль, интерфейсы, диагностика или само устройство)
        /// </summary>
        public void Build(IEnumerable<MirevelDeviceModel> models, MirevelDeviceModel current)
        {
            DeviceTreeStructure ts = current != null ? current.TreeStructure : new DeviceTreeStructure();
            bool[] moduleSelected = (bool[])ts.ModuleSelected.Clone();
            bool ifacesSelected = ts.IfacesSelected;
            bool diagnosticsSelected = ts.DiagnosticsSelected;

            Items.Clear();
            foreach (MirevelDeviceModel model in models)
            {
                DeviceTreeItemSti sti = new DeviceTreeItemSti(model);
                Items.Add(sti.Node);
                TreeViewItemEx selected = sti.Node;

                if (model.Typ == MirevelDeviceTyp.Sibir_100)
                {
                    for (int i = 0; i < moduleSelected.Length; i++)
                    {
                        TreeViewItemEx node = new DeviceTreeItemModule(model, 129 + i).Node;
                        sti.Node.Items.Add(node);
                        if (moduleSelected[i]) selected = node;
                    }
                }
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_01 || model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    TreeViewItemEx ifaces = new DeviceTreeItemIfaces(model).Node;
                    TreeViewItemEx diagnostics = new DeviceTreeItemDiagnostics(model).Node;
                    sti.Node.Items.Add(ifaces);
                    sti.Node.Items.Add(diagnostics);
                    if (ifacesSelected) selected = ifaces;
                    if (diagnosticsSelected) selected = diagnostics;
                }

                sti.Node.IsExpanded = model.TreeStructure.StiExpanded;
                if (model == current)
                    selected.IsSelected = true;
            }
        }
    }
}
