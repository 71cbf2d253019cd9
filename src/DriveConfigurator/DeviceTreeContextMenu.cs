/*
 * A right-click menu for the device tree. The constructor creates every menu entry once, tags it
 * with its operation and wires it to one shared click handler. ShowMenu stores the chosen tree
 * item, refills the menu with the entries for that item's type and opens it. A click reads the
 * entry's tag and turns generic command and template operations into type-specific ones. It then
 * passes the operation and the stored item to Callback. ShowMenu has to run before any click,
 * because the handler reports whatever item the last ShowMenu call stored.
 */
using System;
using SharpLib;
using System.Windows.Controls;

namespace DriveConfigurator {
  /// <summary>
  /// Контекст меню дерева устройств
  /// </summary>
  public class DeviceTreeContextMenu : ContextMenu {
    /// <summary>
    /// Устройство, созданное для этого меню
    /// </summary>
    private DeviceTreeItem _deviceItem = null;

    #region Delegate
    /// <summary>
    /// Обработчик для кнопок
    /// </summary>
    /// <param name="oper">Выбранная команда</param>
    /// <param name="item">Элемент дерева</param>
    public delegate void MenuCallback(DeviceTreeMenuOperation oper, DeviceTreeItem item);
    /// <summary>
    /// Обработчик событий клика кнопок
    /// </summary>
    public MenuCallback Callback = null; 
    #endregion

    #region Buttons
    /// <summary>
    /// Обновить статус подключения
    /// </summary>
    public MenuItem RefreshPcnStateItem = null;
    /// <summary>
    /// Добавить устройство в дерево
    /// </summary>
    public MenuItem AddDeviceItem = null;
    /// <summary>
    /// Записать конфигурацию в память устройства
    /// </summary>
    public MenuItem WriteBaseItem = null;
    /// <summary>
    /// Прочитать конфигурацию с памяти устройства
    /// </summary>
    public MenuItem ReadBaseItem = null;
    /// <summary>
    /// Команда для устройства
    /// </summary>
    public MenuItem CommandItem = null;
    /// <summary>
    /// Загрузить шаблон настроек устройства
    /// </summary>
    public MenuItem ReadTemplateItem = null;
    /// <summary>
    /// Записать шаблон настроек устройства
    /// </summary>
    public MenuItem WriteTemplateItem = null;
    /// <summary>
    /// Записать ПО программатором
    /// </summary>
    public MenuItem WriteSoftItem = null;
    /// <summary>
    /// Устройства, свойства
    /// </summary>
    public MenuItem PropItem = null;
    /// <summary>
    /// Удалить устройство из дерева
    /// </summary>
    public MenuItem DeleteItem = null;
    /// <summary>
    /// Перезагрузить устройство
    /// </summary>
    public MenuItem RestartItem = null;
    /// <summary>
    /// Сбросить в заводские настройки
    /// </summary>
    public MenuItem FactoryItem = null; 
    #endregion

    /// <summary>
    /// Оздать контекст меню
    /// </summary>
    public DeviceTreeContextMenu() {
      // Each entry is built here once and reused on every opening. Its Tag carries the operation
      // that Item_Click casts back, so every entry added here needs a Tag. Headers are not set
      // here: ShowMenu fills them in.
      RefreshPcnStateItem = new MenuItem();
      RefreshPcnStateItem.Tag = DeviceTreeMenuOperation.RefreshPcnState;
      RefreshPcnStateItem.Icon = GuiImages.IconRefresh;
      RefreshPcnStateItem.Click += new System.Windows.RoutedEventHandler(Item_Click);

      AddDeviceItem = new MenuItem();
      AddDeviceItem.Tag = DeviceTreeMenuOperation.AddDevice;
      AddDeviceItem.Icon = GuiImages.IconAdd;
      AddDeviceItem.Click += new System.Windows.RoutedEventHandler(Item_Click);
      // InputGestureText only shows the shortcut next to the entry. It does not bind any key.
      AddDeviceItem.InputGestureText = "Ctrl+N";

      WriteBaseItem = new MenuItem();
      WriteBaseItem.Tag = DeviceTreeMenuOperation.WriteBase;
      WriteBaseItem.Click += new System.Windows.RoutedEventHandler(Item_Click);
      WriteBaseItem.InputGestureText = "F2";

      ReadBaseItem = new MenuItem();
      ReadBaseItem.Tag = DeviceTreeMenuOperation.ReadBase;
      ReadBaseItem.Click += new System.Windows.RoutedEventHandler(Item_Click);
      ReadBaseItem.InputGestureText = "F5";

      CommandItem = new MenuItem();
      CommandItem.Tag = DeviceTreeMenuOperation.Command;
      CommandItem.Click += new System.Windows.RoutedEventHandler(Item_Click);

      ReadTemplateItem = new MenuItem();
      ReadTemplateItem.Tag = DeviceTreeMenuOperation.ReadTemplate;
      ReadTemplateItem.Click += new System.Windows.RoutedEventHandler(Item_Click);
      ReadTemplateItem.InputGestureText = "F6";

      WriteTemplateItem = new MenuItem();
      WriteTemplateItem.Tag = DeviceTreeMenuOperation.WriteTemplate;
      WriteTemplateItem.Click += new System.Windows.RoutedEventHandler(Item_Click);

      PropItem = new MenuItem();
      PropItem.Tag = DeviceTreeMenuOperation.PropView;
      PropItem.Icon = GuiImages.IconSettings;
      PropItem.Click += new System.Windows.RoutedEventHandler(Item_Click);

      WriteSoftItem = new MenuItem();
      WriteSoftItem.Tag = DeviceTreeMenuOperation.WriteSoft;
      WriteSoftItem.Click += new System.Windows.RoutedEventHandler(Item_Click);

      DeleteItem = new MenuItem();
      DeleteItem.Tag = DeviceTreeMenuOperation.Delete;
      DeleteItem.Icon = GuiImages.IconDeleteLight;
      DeleteItem.Click += new System.Windows.RoutedEventHandler(Item_Click);
      DeleteItem.InputGestureText = "Del";

      RestartItem = new MenuItem();
      RestartItem.Tag = DeviceTreeMenuOperation.Restart;
      RestartItem.Click += new System.Windows.RoutedEventHandler(Item_Click);

      FactoryItem = new MenuItem();
      FactoryItem.Tag = DeviceTreeMenuOperation.Factory;
      FactoryItem.Click += new System.Windows.RoutedEventHandler(Item_Click);
    }

    #region EventHandlers
    /// <summary>
    /// Обработчик клика по кнопке меню
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Item_Click(object sender, System.Windows.RoutedEventArgs e) {
      // If no Callback has been assigned, clicks are ignored. The cast assumes the sender is one
      // of the tagged entries built in the constructor.
      if (Callback != null) {
        DeviceTreeMenuOperation oper = (DeviceTreeMenuOperation)(sender as MenuItem).Tag;

        // When the menu was opened with a null item, the operation is passed on unchanged with a
        // null item. Only AddDevice is shown in that case.
        if (_deviceItem != null) {
                    // Разбиение команду на под команды
                    if (oper == DeviceTreeMenuOperation.Command) {
                        // Splits the generic command by item type. For example, Command on a
                        // Module item becomes CommandModule. A type with no case here, such as
                        // Diagnostics, keeps plain Command.
                        switch (_deviceItem.Typ) {
                            case DeviceTreeItemTyp.Sti:
                            oper = DeviceTreeMenuOperation.CommandSti;
                            break;
                            case DeviceTreeItemTyp.Module:
                            oper = DeviceTreeMenuOperation.CommandModule;
                            break;
                            case DeviceTreeItemTyp.Ifaces:
                            oper = DeviceTreeMenuOperation.CommandIfaces;
                            break;
                      
                        }
                    }
                    // Разбиение загрузки шаблона на под типы
                    if (oper == DeviceTreeMenuOperation.ReadTemplate) {
                        // There is no Ifaces case here, so ReadTemplate on an Ifaces or
                        // Diagnostics item reaches Callback unchanged.
                        switch (_deviceItem.Typ) {
                            case DeviceTreeItemTyp.Sti:
                            oper = DeviceTreeMenuOperation.ReadTemplateSti;
                            break;                           
                            case DeviceTreeItemTyp.Module:
                            oper = DeviceTreeMenuOperation.ReadTemplateModule;
                            break;                           
                        }
                    }
                    // Разбиение сохранения шаблона на под типы
                    if (oper == DeviceTreeMenuOperation.WriteTemplate) {
                        // Same split for saving a template: only Sti and Module get their own
                        // operations, and other types keep WriteTemplate.
                        switch (_deviceItem.Typ) {
                            case DeviceTreeItemTyp.Sti:
                            oper = DeviceTreeMenuOperation.WriteTemplateSti;
                            break;
                            case DeviceTreeItemTyp.Module:
                            oper = DeviceTreeMenuOperation.WriteTemplateModule;
                            break;
                        }
                    }
                }
                // Callback receives the possibly refined operation and the item stored by the last
                // ShowMenu call, which may be null.
                Callback(oper, _deviceItem);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Вывести кнопки для устройства
        /// </summary>
        /// <param name="item">Устройство</param>
        public void ShowMenu(DeviceTreeItem item) {
            // This field is what later clicks report, so each opening must go through this method
            // to keep the item and the shown entries in step.
            _deviceItem = item;

            // The same MenuItem instances are added again on every call, so the old contents are
            // cleared first. Without this, entries from the previous opening would stay in the
            // menu.
            Items.Clear();

            // A null item is mapped to Unknow so that it falls into the default branch instead of
            // dereferencing null.
            switch (_deviceItem == null ? DeviceTreeItemTyp.Unknow : _deviceItem.Typ) {
                case DeviceTreeItemTyp.Sti:
                case DeviceTreeItemTyp.Ifaces:
                case DeviceTreeItemTyp.Diagnostics:
                    // Sti, Ifaces and Diagnostics items share one full layout. All headers are set
                    // again on each call, because the Module and default branches write only some
                    // of them.
                    RefreshPcnStateItem.Header = "Обновить состояние подключений к серверу";
                    AddDeviceItem.Header = "Добавить устройство";
                    WriteBaseItem.Header = "Записать конфигурацию";
                    ReadBaseItem.Header = "Прочитать конфигурацию";
                    CommandItem.Header = "Выполнить команду";
                    WriteTemplateItem.Header = "Сохранить шаблон настроек";
                    ReadTemplateItem.Header = "Загрузить шаблон настроек";
                    RestartItem.Header = "Перезагрузить устройство";
                    WriteSoftItem.Header = "Записать ПО";
                    FactoryItem.Header = "Сбросить конфигурацию";
                    DeleteItem.Header = "Удалить";
                    PropItem.Header = "Свойства";

                    // The connection-state refresh entry is shown only when the configured
                    // connection type string equals the text form of PcnDrive.
                    if (Program.Config.ConnectTypStr == Attributes.ToText(DeviceConnectTyp.PcnDrive)) {
                        Items.Add(RefreshPcnStateItem);
                    }
                    Items.Add(AddDeviceItem);
                    // A new Separator is created each time rather than reused, because the menu is
                    // cleared and rebuilt on every call.
                    Items.Add(new Separator());
                    Items.Add(WriteBaseItem);
                    Items.Add(ReadBaseItem);
                    Items.Add(CommandItem);
                    Items.Add(new Separator());
                    Items.Add(WriteTemplateItem);
                    Items.Add(ReadTemplateItem);
                    Items.Add(new Separator());
                    Items.Add(RestartItem);
                    Items.Add(new Separator());
                    Items.Add(WriteSoftItem);
                    Items.Add(new Separator());
                    Items.Add(FactoryItem);
                    Items.Add(new Separator());
                    Items.Add(DeleteItem);
                    Items.Add(new Separator());
                    Items.Add(PropItem);
                    break;
                // Module items get only the configuration, command and template entries. There is
                // no add, delete, restart or properties entry for them.
                case DeviceTreeItemTyp.Module:
                    WriteBaseItem.Header = "Записать конфигурацию";
                    ReadBaseItem.Header = "Прочитать конфигурацию";
                    CommandItem.Header = "Выполнить команду";
                    WriteTemplateItem.Header = "Сохранить шаблон настроек";
                    ReadTemplateItem.Header = "Загрузить шаблон настроек";
                    Items.Add(WriteBaseItem);
                    Items.Add(ReadBaseItem);
                    Items.Add(CommandItem);
                    Items.Add(new Separator());
                    Items.Add(WriteTemplateItem);
                    Items.Add(ReadTemplateItem);
                    break;
                // Covers a null item, Unknow and any type not listed above, offering only the
                // add-device entry.
                default:
                    AddDeviceItem.Header = "Добавить устройство";
                    Items.Add(AddDeviceItem);
                    break;
            }
          // Opens the menu from code, so the caller only needs to call ShowMenu rather than set
          // ContextMenu on a control.
          IsOpen = true;
        }
        #endregion
  }
}
