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
        /// Построить дерево заново по моделям; выбирается узел текущей модели
        /// </summary>
        public void Build(IEnumerable<MirevelDeviceModel> models, MirevelDeviceModel current)
        {
            Items.Clear();
            foreach (MirevelDeviceModel model in models)
            {
                DeviceTreeItemSti sti = new DeviceTreeItemSti(model);
                Items.Add(sti.Node);

                if (model.Typ == MirevelDeviceTyp.Sibir_100)
                {
                    sti.Node.Items.Add(new DeviceTreeItemModule(model, 129).Node);
                    sti.Node.Items.Add(new DeviceTreeItemModule(model, 130).Node);
                }
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_01 || model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    sti.Node.Items.Add(new DeviceTreeItemIfaces(model).Node);
                    sti.Node.Items.Add(new DeviceTreeItemDiagnostics(model).Node);
                }

                sti.Node.IsExpanded = model.TreeStructure.StiExpanded;
                if (model == current)
                    sti.Node.IsSelected = true;
            }
        }
    }
}
