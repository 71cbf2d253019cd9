/*
 * Shows a dialog listing read and write commands for a device model's configuration blocks, chosen
 * by the kind of tree item and the device type, and lets the user tick them. Each ExecCommand
 * pairs one block with one direction, and its Check property reads and writes that block's IsRead
 * or IsWrite flag directly, so ticking a row marks the block itself. Holding Shift or Ctrl while
 * ticking makes the window apply the same state to every command of that direction through
 * CommandSetGroup. On OK the window counts every set flag across the model and its devices into
 * CheckedItems and closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;

namespace SharpLib
{
    public partial class WindowWriteReadCommand : Window
    {
        /// <summary>
        /// Number of set read and write flags, filled only by OkClick; it stays 0 if the dialog is
        /// cancelled or is closed from Window_Loaded.
        /// </summary>
        private int _checkedItems;

        /// <summary>
        /// Read by the caller after the dialog returns; a block with both flags set counts as 2.
        /// </summary>
        public int CheckedItems { get { return _checkedItems; } }

        private MirevelDeviceModel _model;
        /// <summary>
        /// Kind of tree item the dialog was opened for; Window_Loaded branches on it to choose
        /// which blocks become commands.
        /// </summary>
        private DeviceTreeItemTyp _treeTyp;
        /// <summary>
        /// Module address, used only when _treeTyp is Module to look up that module's model.
        /// </summary>
        private int _addr;

        public WindowWriteReadCommand(MirevelDeviceModel model, DeviceTreeItemTyp treeTyp, int addr)
            : base()
        {
            _treeTyp = treeTyp;
            _model = model;
            _addr = addr;
            // Runs on the model before any command is built. OkClick later counts flags on every
            // block of the model and its devices, not only the listed ones, so whatever this call
            // leaves on those flags is where that count starts.
            _model.RecursiveBlockOperationClear();

            InitializeComponent();

            // Ties the dialog to the current main window; with ShowInTaskbar off it has no taskbar
            // entry of its own.
            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;
            // Bindings in the XAML resolve against the window itself.
            this.DataContext = this;
            _checkedItems = 0;
        }

        /// <summary>
        /// Fills the list once the window has loaded. Each block that exists in the chosen branch
        /// gives two commands, the write command first and then the read command, in a fixed order.
        /// Razdel, Rcd and Slot, and any tree kind not tested here, leave the list empty.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<ExecCommand> list = new List<ExecCommand>();

            // Sti branch: a Sibir_100 model gets its Sib blocks, the three Mirag_DT types get a
            // different block set, and any other device type adds nothing.
            if (_treeTyp == DeviceTreeItemTyp.Sti)
            {
                if (_model.Typ == MirevelDeviceTyp.Sibir_100)
                {
                    if (_model.Config.BlockSibTactic != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTactic, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTactic, true));
                    }
                    if (_model.Config.BlockKeysMars != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockKeysMars, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockKeysMars, true));
                    }
                    if (_model.Config.BlockSibTelem != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelem, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelem, true));
                    }
                    if (_model.Config.BlockSibTrack != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTrack, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTrack, true));
                    }
                    if (_model.Config.BlockSibCalib_0_0 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_0, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_0, true));
                    }
                    // From here on, a calibration block also needs IsSupportedByFirmware to be
                    // true; BlockSibCalib_0_0 above is added whenever it is not null.
                    if (_model.Config.BlockSibCalib_0_1 != null && _model.Config.BlockSibCalib_0_1.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_1, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_1, true));
                    }
                    if (_model.Config.BlockSibCalib_0_2 != null && _model.Config.BlockSibCalib_0_2.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_2, true));
                    }
                    if (_model.Config.BlockSibCalib_0_3 != null && _model.Config.BlockSibCalib_0_3.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_3, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_0_3, true));
                    }
                    if (_model.Config.BlockSibCalib_1_0 != null && _model.Config.BlockSibCalib_1_0.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_0, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_0, true));
                    }
                    if (_model.Config.BlockSibCalib_1_1 != null && _model.Config.BlockSibCalib_1_1.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_1, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_1, true));
                    }
                    if (_model.Config.BlockSibCalib_1_2 != null && _model.Config.BlockSibCalib_1_2.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_2, true));
                    }
                    if (_model.Config.BlockSibCalib_1_3 != null && _model.Config.BlockSibCalib_1_3.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_3, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_1_3, true));
                    }
                    if (_model.Config.BlockSibCalib_2_0 != null && _model.Config.BlockSibCalib_2_0.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_0, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_0, true));
                    }
                    if (_model.Config.BlockSibCalib_2_1 != null && _model.Config.BlockSibCalib_2_1.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_1, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_1, true));
                    }
                    if (_model.Config.BlockSibCalib_2_2 != null && _model.Config.BlockSibCalib_2_2.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_2, true));
                    }
                    if (_model.Config.BlockSibCalib_2_3 != null && _model.Config.BlockSibCalib_2_3.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_3, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_2_3, true));
                    }
                    if (_model.Config.BlockSibCalib_3_0 != null && _model.Config.BlockSibCalib_3_0.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_0, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_0, true));
                    }
                    if (_model.Config.BlockSibCalib_3_1 != null && _model.Config.BlockSibCalib_3_1.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_1, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_1, true));
                    }
                    if (_model.Config.BlockSibCalib_3_2 != null && _model.Config.BlockSibCalib_3_2.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_2, true));
                    }
                    if (_model.Config.BlockSibCalib_3_3 != null && _model.Config.BlockSibCalib_3_3.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_3, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_3_3, true));
                    }
                    if (_model.Config.BlockSibCalib_4_0 != null && _model.Config.BlockSibCalib_4_0.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_0, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_0, true));
                    }
                    if (_model.Config.BlockSibCalib_4_1 != null && _model.Config.BlockSibCalib_4_1.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_1, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_1, true));
                    }
                    if (_model.Config.BlockSibCalib_4_2 != null && _model.Config.BlockSibCalib_4_2.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_2, true));
                    }
                    if (_model.Config.BlockSibCalib_4_3 != null && _model.Config.BlockSibCalib_4_3.IsSupportedByFirmware == true)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_3, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib_4_3, true));
                    }
                                                        
                }
                else if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 || _model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    // Mirag_DT blocks are added whenever they are not null, with no firmware
                    // check.
                    if (_model.Config.BlockMi != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockMi, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockMi, true));
                    }
                    if (_model.Config.BlockDns != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockDns, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockDns, true));
                    }
                    if (_model.Config.BlockData != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockData, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockData, true));
                    }
                    if (_model.Config.BlockSms != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSms, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSms, true));
                    }
                    if (_model.Config.BlockVoice != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockVoice, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockVoice, true));
                    }
                    if (_model.Config.BlockSti != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSti, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSti, true));
                    }
                    if (_model.Config.BlockSibTrack2 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTrack2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTrack2, true));
                    }
                    if (_model.Config.BlockEgts != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockEgts, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockEgts, true));
                    }
                    if (_model.Config.BlockTamper != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockTamper, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockTamper, true));
                    }
                }
            }
            else if (_treeTyp == DeviceTreeItemTyp.Razdel || _treeTyp == DeviceTreeItemTyp.Rcd || _treeTyp == DeviceTreeItemTyp.Slot)
            {
            }
            else if (_treeTyp == DeviceTreeItemTyp.Module)
            {
                // Commands come from the module's own model, found by _addr, and not from _model,
                // so these rows change flags on that model's blocks.
                MirevelDeviceModel mi = _model.GetModelByModule(_addr);

                // Only BlockMiMars is offered for a module.
                if (mi.Config.BlockMiMars != null)
                {
                    list.Add(new ExecCommand(this, mi.Config.BlockMiMars, false));
                    list.Add(new ExecCommand(this, mi.Config.BlockMiMars, true));
                }

            }
            else if (_treeTyp == DeviceTreeItemTyp.Ifaces)
            {
                // Interface blocks are listed only for the three Mirag_DT types. Unlike the Sibir
                // calibration blocks, each BlockSibCalib2 block is added whenever it is not null.
                if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 || _model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    if (_model.Config.BlockKeys != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockKeys, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockKeys, true));
                    }
                    if (_model.Config.BlockSibTelem2Channels != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelem2Channels, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelem2Channels, true));
                    }
                    if (_model.Config.BlockSibTelem2 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelem2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelem2, true));
                    }
                    if (_model.Config.BlockSibTelemEvents != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelemEvents, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibTelemEvents, true));
                    }
                    if (_model.Config.BlockSibLls != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibLls, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibLls, true));
                    }
                    if (_model.Config.BlockIns != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockIns, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockIns, true));
                    }
                    if (_model.Config.BlockOutputs != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockOutputs, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockOutputs, true));
                    }
                    if (_model.Config.BlockDallas != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockDallas, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockDallas, true));
                    }
                    if (_model.Config.BlockBluetooth != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockBluetooth, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockBluetooth, true));
                    }
                    if (_model.Config.BlockCanlog != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockCanlog, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockCanlog, true));
                    }
                    if (_model.Config.BlockCan != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockCan, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockCan, true));
                    }
                    if (_model.Config.BlockSibCalib2_0 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_0, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_0, true));
                    }
                    if (_model.Config.BlockSibCalib2_1 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_1, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_1, true));
                    }
                    if (_model.Config.BlockSibCalib2_2 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_2, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_2, true));
                    }
                    if (_model.Config.BlockSibCalib2_3 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_3, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_3, true));
                    }
                    if (_model.Config.BlockSibCalib2_4 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_4, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_4, true));
                    }
                    if (_model.Config.BlockSibCalib2_5 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_5, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_5, true));
                    }
                    if (_model.Config.BlockSibCalib2_6 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_6, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_6, true));
                    }
                    if (_model.Config.BlockSibCalib2_7 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_7, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_7, true));
                    }
                    if (_model.Config.BlockSibCalib2_8 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_8, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_8, true));
                    }
                    if (_model.Config.BlockSibCalib2_9 != null)
                    {
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_9, false));
                        list.Add(new ExecCommand(this, _model.Config.BlockSibCalib2_9, true));
                    }
                                        
                }
            }

            // The list is bound as it stands. PART_buttonUnselect_Click and CommandSetGroup walk
            // its items and cast each one to ExecCommand.
            PART_listViewCommands.ItemsSource = list;

            // Commands always come in pairs, so the count is even. Below 3 means no block at all
            // or a single block giving 2 commands, and in both cases the hint label is hidden.
            if (list.Count < 3)
            {
                PART_labelHint.Visibility = System.Windows.Visibility.Hidden;
            }

            // With nothing to run, an informational message is shown and DialogResult false closes
            // the dialog at once; CheckedItems stays 0.
            if (list.Count == 0)
            {
                WindowMessageBox.ShowInformation("Нет команд доступных для выполнения.");
                DialogResult = false;
            }
        }

        /// <summary>
        /// Counts ticks by reading the blocks' flags rather than the list, because Check stores
        /// straight into IsRead and IsWrite. It walks _model.Config.Blocks and then the blocks of
        /// each entry in _model.Devices. For example, two blocks with both flags set plus one block
        /// with only IsRead set give 2 + 2 + 1 = 5.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Reset before counting so the result never adds onto an earlier count.
            _checkedItems = 0;

            foreach (var i in _model.Config.Blocks)
            {
                if (i.IsRead == true) _checkedItems++;
                if (i.IsWrite == true) _checkedItems++;
            }

            // Device models' blocks are counted as well. A tick made on a module's model in the
            // Module branch reaches the total only if that model is one of these entries.
            foreach (var m in _model.Devices)
            {
                foreach (var i in m.Config.Blocks)
                {
                    if (i.IsRead == true) _checkedItems++;
                    if (i.IsWrite == true) _checkedItems++;
                }
            }

            // Setting DialogResult on a window shown with ShowDialog closes it and hands true back
            // to the caller.
            DialogResult = true;
        }

        /// <summary>
        /// Enter released in a control acts as OK. The key event args can be passed on because
        /// KeyEventArgs derives from RoutedEventArgs.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OkClick(sender, e);
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Closes with false. Flags already ticked on the blocks are left as they are here, and
            // CheckedItems keeps the value it had.
            DialogResult = false;
        }

        /// <summary>
        /// Toggles the clicked row's command. Sender must be a ListViewItem whose Content is an
        /// ExecCommand, or the direct cast throws. A Shift or Ctrl key held at the click spreads
        /// the new state to the whole direction through the Check setter.
        /// </summary>
        private void PART_listViewHandleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (item != null)
            {
                ExecCommand cmd = (ExecCommand)item.Content;
                cmd.Check = !cmd.Check;                     
            }
        }

        /// <summary>
        /// Clears every listed command, which clears the matching IsRead or IsWrite flag on the
        /// listed blocks. If Shift or Ctrl is held, each setter also calls CommandSetGroup with
        /// false. That ends quickly because the setter's equality check skips items that are
        /// already cleared.
        /// </summary>
        private void PART_buttonUnselect_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < PART_listViewCommands.Items.Count; i++)
            {
                ExecCommand cmd = (ExecCommand)PART_listViewCommands.Items[i];
                cmd.Check = false;
            }
        }

        /// <summary>
        /// Called from ExecCommand.Check while Shift or Ctrl is held; sets every listed command of
        /// the given direction to value. Re-entry stays bounded because each setter only acts, and
        /// only calls back here, when its flag actually changes.
        /// </summary>
        public void CommandSetGroup(bool isRead, bool value)
        {
            for (int i = 0; i < PART_listViewCommands.Items.Count; i++)
            {
                ExecCommand cmd = (ExecCommand)PART_listViewCommands.Items[i];
                // isRead picks the column: true targets read commands and false targets write
                // commands, so a group tick never crosses directions.
                if (cmd.IsRead == isRead)
                {
                    cmd.Check = value;
                }
            }
        }
    }

    /// <summary>
    /// One row of the list: a block paired with a direction. Two instances share each block, one
    /// with isRead false and one with isRead true, and each reads and writes only its own flag on
    /// that block.
    /// </summary>
    public class ExecCommand : INotifyPropertyChanged
    {
        DeviceBlockBase _block;

        bool _isRead;

        /// <summary>
        /// Window that owns the list; used only to spread a Shift or Ctrl tick to the other
        /// commands of the same direction.
        /// </summary>
        WindowWriteReadCommand _hostObj;

        /// <summary>
        /// Row caption: a Russian read or write prefix followed by the block's Desc in single
        /// quotes.
        /// </summary>
        public string Title { get { return (_isRead == true ? "Чтение '" : "Запись '") + _block.Desc + "'"; } }

        /// <summary>
        /// State lives on the block, not here. The getter returns the block's IsWrite or IsRead, so
        /// a change made to those flags elsewhere shows on the next read, but PropertyChanged is
        /// raised only by this setter.
        /// </summary>
        public bool Check
        {
            get
            {
                if (_isRead == false)
                {
                    return _block.IsWrite;
                }
                else
                {
                    return _block.IsRead;
                }
            }
            set
            {
                if (_isRead == false)
                {
                    // The equality guard skips no-op writes and also ends the recursion through
                    // CommandSetGroup. Example with three unticked write rows and Shift held:
                    // ticking row 0 sets its flag and calls the group. That call skips row 0 and
                    // changes row 1, which calls the group again. The inner call skips rows 0 and
                    // 1 and changes row 2, whose own call finds nothing left to change. The outer
                    // loops then skip the rows that are already set.
                    if (_block.IsWrite != value)
                    {
                        _block.IsWrite = value;

                        // ModifierKeys is read at the moment the setter runs, so the spread
                        // depends on the keys held then, whether the change came from a click or
                        // from CommandSetGroup itself.
                        if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift ||
                            (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                        {
                            _hostObj.CommandSetGroup(_isRead, value);
                        }


                        // Raised after the group spread, so the other rows report their change
                        // before this one does.
                        NotifyPropertyChanged("Check");
                    }
                }
                else
                {
                    // Read direction works like the write branch above, on IsRead, with the same
                    // guard and the same Shift or Ctrl spread.
                    if (_block.IsRead != value)
                    {
                        _block.IsRead = value;

                        if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift ||
                            (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                        {
                            _hostObj.CommandSetGroup(_isRead, value);
                        }

                        NotifyPropertyChanged("Check");
                    }
                }
            }
        }

        /// <summary>
        /// Direction of this row; CommandSetGroup matches on it.
        /// </summary>
        public bool IsRead { get { return _isRead; } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// isRead true makes this the read row for the block and false the write row; Window_Loaded
        /// creates the write row first.
        /// </summary>
        public ExecCommand(WindowWriteReadCommand hostObj, DeviceBlockBase block, bool isRead)
        {
            _hostObj = hostObj;
            _block = block;
            _isRead = isRead;
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, such as the ListView's binding.
        /// </summary>
        void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
