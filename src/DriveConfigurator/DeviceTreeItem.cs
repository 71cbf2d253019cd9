using SharpLib;
using System.Windows.Controls;
using System.Windows;

namespace DriveConfigurator {
  /// <summary>
  /// Базовый элемент дерева устройств
  /// </summary>
  public class DeviceTreeItem {

    protected const string IMAGE_PATH = @"Source\Controls\DeviceTree\Images\";

    /// <summary>
    /// Тип элемента
    /// </summary>
    private DeviceTreeItemTyp _typ = DeviceTreeItemTyp.Unknow;
    /// <summary>
    /// Модель устройства
    /// </summary>
    private MirevelDeviceModel _model = null;
    /// <summary>
    /// Элемент в графическом дереве
    /// </summary>
    private TreeViewItemEx _node = null;

    /// <summary>
    /// Тип элемента
    /// </summary>
    public DeviceTreeItemTyp Typ { get { return _typ; } set { _typ = value; } }
    /// <summary>
    /// Модель устройства
    /// </summary>
    public MirevelDeviceModel Model { get { return _model; } }
    /// <summary>
    /// Элемент в графическом дереве
    /// </summary>
    public TreeViewItemEx Node { get { return _node; } }

    /// <summary>
    /// Создать элемент и привязать модель
    /// </summary>
    /// <param name="typ">Тип элемента</param>
    /// <param name="model">Модель устройства</param>
    protected DeviceTreeItem(DeviceTreeItemTyp typ, MirevelDeviceModel model) {
      _typ = typ;
      _model = model;
      _node = new TreeViewItemEx();
      // Tag points back to this item so that code holding only the visual node can reach the item
      // and its model.
      _node.Tag = this;
    }
  }

  /// <summary>
  /// Устройство
  /// </summary>
  public class DeviceTreeItemSti : DeviceTreeItem {

    private uint _serial;
    private string _title;

    /// <summary>
    /// Номер устройства в сети
    /// </summary>
    public uint Serial { get { return _serial; } set { _serial = value; UpdateTitle(); } }
    /// <summary>
    /// Название для устройства, заменяющее серийный номер
    /// </summary>
    public string Title { get { return _title; } set { _title = value; UpdateTitle(); } }

    /// <summary>
    /// Создать элемент устройства
    /// </summary>
    /// <param name="model">Модель устройства</param>
    public DeviceTreeItemSti(MirevelDeviceModel model)
      : base(DeviceTreeItemTyp.Sti, model) {
      // The icon is chosen from the model. The text after the header joins the version and tasks
      // text.
      Node.Icon = ResourcesWpf.LoadImage(DeviceTreeControl.IconStiSelect(model)).Source;
      Node.AfterHeader = model.VersionTextGet() + model.TasksTextGet();

      Node.Expanded += new RoutedEventHandler(Node_Expanded);
      Node.Collapsed += new RoutedEventHandler(Node_Collapsed);
      Node.Selected += new RoutedEventHandler(Node_Selected);
      Node.Unselected += new RoutedEventHandler(Node_Unselected);

      // The backing fields are set directly so that the header is built once, after both values
      // are in place. The property setters would each call UpdateTitle.
      _serial = Model.Serial;
      // With ObjName "Hall" and Serial 1234 the title is "Hall [1234]". An empty ObjName gives an
      // empty title, so the header falls back to the serial and description.
      _title = Model.ObjName != "" ? Model.ObjName + " [" + Model.Serial.ToString() + "]" : "";
      UpdateTitle();
    }

    #region EventHandlers
    /// <summary>
    /// Обработчик события раскрытия элемента дерева устройства
    /// </summary>
    /// <param name="sender">Объект, инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void Node_Expanded(object sender, RoutedEventArgs e) {
      // The model is saved only when the flag actually changes, so repeated events cause no extra
      // writes. Marking the event handled keeps handlers further along the route from reacting to
      // this node's expansion.
      if (!Model.TreeStructure.StiExpanded) {
        Model.TreeStructure.StiExpanded = true;
        Model.Save();
      }
      e.Handled = true;
    }

    /// <summary>
    /// Обработчик события закрытия элемента дерева устройства
    /// </summary>
    /// <param name="sender">Объект, инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void Node_Collapsed(object sender, RoutedEventArgs e) {
      // This mirrors Node_Expanded: the model is saved only on a real change.
      if (Model.TreeStructure.StiExpanded) {
        Model.TreeStructure.StiExpanded = false;
        Model.Save();
      }
      e.Handled = true;
    }

    /// <summary>
    /// Обработчик события выделения элемента дерева устройства
    /// </summary>
    /// <param name="sender">Объект, инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void Node_Selected(object sender, RoutedEventArgs e) {
      // The selection state goes to the tree structure without calling Model.Save, unlike the
      // expand state.
      Model.TreeStructure.StiSelectedChange(true);
      e.Handled = true;
    }

    /// <summary>
    /// Обработчик события снятия выделения элемента дерева устройства
    /// </summary>
    /// <param name="sender">Объект, инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void Node_Unselected(object sender, RoutedEventArgs e) {
      Model.TreeStructure.StiSelectedChange(false);
      e.Handled = true;
    } 
    #endregion

    #region Methods
    /// <summary>
    /// Обновить заголовок
    /// </summary>
    private void UpdateTitle() {
      // A valid Title replaces the serial in the header. Both forms end with a space.
      if (Title.IsValid()) {
        Node.Header = string.Format("{0} ", Title);
      } else {
        // For Serial 1234 and Desc "Panel" the header is "[1234] - Panel ".
        Node.Header = string.Format("[{0}] - {1} ", Serial, Model.Desc);
      }
    } 
    #endregion

  }

  /// <summary>
  /// Модуль расширения устройства
  /// </summary>
  public class DeviceTreeItemModule : DeviceTreeItem {
    /// <summary>
    /// Картинка с модулем
    /// </summary>
    private const string IMAGE_SLOT = @"Source\Controls\DeviceTree\Images\device.slot.ico";
    
    /// <summary>
    /// Адрес (ид) модуля в устройстве
    /// </summary>
    private int _adr;
    /// <summary>
    /// Адрес (ид) модуля в устройстве
    /// </summary>
    public int Adr { get { return _adr; } set { _adr = value; } }

    /// <summary>
    /// Создать элемент устройства
    /// </summary>
    /// <param name="model">Модель устройства</param>
    /// <param name="adr">Адрес (ид) модуля в устройстве</param>
    public DeviceTreeItemModule(MirevelDeviceModel model, int adr)
      : base(DeviceTreeItemTyp.Module, model) {
      Adr = adr;
      Node.Icon = ResourcesWpf.LoadImage(IMAGE_SLOT).Source;
      // Address 129 is shown as slot [1] and address 130 as slot [2]. Any other address is
      // labelled as an unknown module.
      if (adr == 129) {
        MirevelDeviceModel module = model.GetModelByModule(129);
        if (module != null) {
          Node.Header = string.Format("[1] - {0} ", MirevelDevices.GetDesc(module.Typ));
        } else {
          Node.Header = "[1] - нет модели ";
        }
      } else if (adr == 130) {
        MirevelDeviceModel module = model.GetModelByModule(130);
        if (module != null) {
          Node.Header = string.Format("[2] - {0} ", MirevelDevices.GetDesc(module.Typ));
        } else {
          Node.Header = "[2] - нет модели ";
        }
      } else {
        Node.Header = "Неизвестный модуль ";
      }

      // Modules track only selection. Their expand state is not recorded.
      Node.Selected += new RoutedEventHandler(Node_Selected);
      Node.Unselected += new RoutedEventHandler(Node_Unselected);
    }

    #region EventHandlers
    /// <summary>
    /// Обработчик события выделения элемента дерева устройства
    /// </summary>
    /// <param name="sender">Объект, инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void Node_Selected(object sender, RoutedEventArgs e) {
      // Selection is recorded per module address, so two modules of one device are kept apart.
      Model.TreeStructure.ModuleSelectedChange(Adr, true);
      e.Handled = true;
    }

    /// <summary>
    /// Обработчик события снятия выделения элемента дерева устройства
    /// </summary>
    /// <param name="sender">Объект, инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void Node_Unselected(object sender, RoutedEventArgs e) {
      Model.TreeStructure.ModuleSelectedChange(Adr, false);
      e.Handled = true;
    } 
    #endregion

  }
}
