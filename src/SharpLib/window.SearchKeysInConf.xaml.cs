/*
 * Runs a modal dialog that searches the key texts of every model in the device manager, and of
 * each model's nested devices, and lets the user pick one match. Each key release in the search
 * box clears the list and rebuilds it in two passes: first the texts that start with the search
 * string, then, only if that found nothing, the texts that contain it further in. Loading the
 * window runs the same search for whatever TxtSearch the caller set. OK or a double-click stores
 * the single selected row in SelectedKey before closing with a true result.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace SharpLib
{
    public partial class WindowSearchKeysInConf: Window
    {    
        /// <summary>
        /// Bound through ItemsKeys, because DataContext is the window itself; the search methods
        /// refill it in place.
        /// </summary>
        private ObservableCollection<WindowSearchKeysInConfItem> _itemsKeys;
        private MirevelDeviceManager _deviceManager;

        public ObservableCollection<WindowSearchKeysInConfItem> ItemsKeys
        {
            get { return _itemsKeys; }
        }
        /// <summary>
        /// Result read by the caller after the dialog closes; it is null unless exactly one row was
        /// selected.
        /// </summary>
        public WindowSearchKeysInConfItem SelectedKey;
        /// <summary>
        /// Caller may set this before showing the window; Loaded copies it into the search box and
        /// searches with it.
        /// </summary>
        public string TxtSearch;

        public WindowSearchKeysInConf(MirevelDeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
            _itemsKeys = new ObservableCollection<WindowSearchKeysInConfItem>();
            TxtSearch = "";

            InitializeComponent();

            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;
            DataContext = this;
        }

        private void windowSearchKeysInConf_Loaded(object sender, RoutedEventArgs e)
        {
            PART_textEditSearch.Text = TxtSearch;
            // The list is still empty here because the constructor just created it, so it needs no
            // Clear.
            UpdateKeyFoundList(true);
            if (_itemsKeys.Count == 0)
            {
                UpdateKeyFoundList(false);
            }
            PART_textEditSearch.Focus();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            FillSelection();
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }

        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FillSelection();
            this.DialogResult = true;
            e.Handled = true;
        }

        private void FillSelection()
        {
            SelectedKey = null;
            // With zero or several rows selected, SelectedKey stays null even though the dialog
            // closes with true.
            if (listView1.SelectedItems.Count == 1)
            {
                SelectedKey = listView1.SelectedItems[0] as WindowSearchKeysInConfItem;
            }
        }
       
        /// <summary>
        /// Empty or null TxtSearch adds nothing. The match is case-insensitive under the invariant
        /// culture. Results are appended, so callers clear the list first.
        /// </summary>
        private void UpdateKeyFoundList(bool isFromBeg)
        {
            if (TxtSearch != null && TxtSearch.Length > 0)
            {
                //Поиск в основных устройствах
                foreach (MirevelDeviceModel model in _deviceManager.Models)
                {
                    for (int i = 0; i < MirevelDeviceModelConst.GetKeysCount(model.Typ); i++)
                    {
                        string txt = model.KeyTextGet(i);
                        if (txt.Length != 0)
                        {
                            int idx = txt.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase);
                            // IndexOf returns -1 for no match, so the two passes select disjoint
                            // sets: for "ab", the text "Abc" (idx 0) matches only in the first
                            // pass and "xab" (idx 1) only in the second.
                            if ((isFromBeg && idx == 0) || (!isFromBeg && idx > 0))
                            {
                                // A null owner becomes an empty string, and the section name is
                                // looked up by the model's own Razdel.
                                _itemsKeys.Add(new WindowSearchKeysInConfItem(i, txt, (model.KeyOwners[i] != null ? model.KeyOwners[i] : ""),
                                            model.Serial, model.Razdel, model.PartiteGetSelfNumber(), model.ObjName, model.Desc, model.TreeStructure.ObjNameRazdel[model.Razdel]));
                            }
                        }
                    }
                    //Поиск в устройствах
                    foreach (MirevelDeviceModel devModel in model.Devices)
                    {
                        for (int i = 0; i < MirevelDeviceModelConst.GetKeysCount(devModel.Typ); i++)
                        {
                            string txt = devModel.KeyTextGet(i);
                            if (txt.Length != 0)
                            {
                                int idx = txt.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase);
                                if ((isFromBeg && idx == 0) || (!isFromBeg && idx > 0))
                                {
                                    // Serial, partite number, object name and description come
                                    // from the parent model, while the section and its name come
                                    // from the nested device.
                                    _itemsKeys.Add(new WindowSearchKeysInConfItem(i, txt, (devModel.KeyOwners[i] != null ? devModel.KeyOwners[i] : ""),
                                                model.Serial, devModel.Razdel, model.PartiteGetSelfNumber(), model.ObjName, model.Desc, model.TreeStructure.ObjNameRazdel[devModel.Razdel]));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every key release, navigation keys included, so the list is rebuilt each time.
        /// </summary>
        private void PART_textEditSearch_KeyUp(object sender, KeyEventArgs e)
        {
            _itemsKeys.Clear();
            TxtSearch = PART_textEditSearch.Text;
            UpdateKeyFoundList(true);
            if (_itemsKeys.Count == 0)
            {
                UpdateKeyFoundList(false);
            }
        }
    }
}
