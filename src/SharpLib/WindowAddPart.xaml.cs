/*
 * Code-behind for a dialog where the user picks a child device type, slot or partition to add
 * under a tree item, along with its serial, address, RCD count and an optional saved template. The
 * caller passes the item kind and parent device type, then sets exclusion flags, address/count
 * defaults and preselections before the window loads, because Window_Loaded reads them. Loading
 * fills the shared type combo for that kind, then fills the templates (and for Rcd the
 * address/count) for the selected type. Changing the selection refreshes those. OK writes the
 * template choice to Program.Config, sets DialogResult, and the caller then reads the getters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharpLib {
    public partial class WindowAddPart : Window {
        /// <summary>
        /// Kind of item being added; it decides which panels are shown and how the type combo is
        /// filled.
        /// </summary>
        private DeviceTreeItemTyp _typ;
        /// <summary>
        /// Parent device type whose allowed children or slots fill the type combo.
        /// </summary>
        private MirevelDeviceTyp _deviceTyp;

        /// <summary>
        /// Preselection hints: the fill methods select the matching entry, else the first one.
        /// </summary>
        private MirevelDeviceTyp _deviceTypChildLastAdded;
        private MirevelSlot _deviceSlotLastAdded;

        /// <summary>
        /// Rebuilt on every FillTemplatesList call for the current type; OkClick searches it by
        /// name.
        /// </summary>
        private MirevelTemplatesManager _templateManager;
        /// <summary>
        /// Stays null unless OK is pressed while the template checkbox is enabled and checked.
        /// </summary>
        private MirevelDeviceModel _selectedTemplate;

        public DeviceTreeItemTyp Typ {
            get {
                return this._typ;
            }
        }
        public uint Serial {
            get {
                return PART_textEditSerial.Text.ToUInt32Ex(10);
            }
            set {
                this.PART_textEditSerial.Text = value.ToStringEx(10);
            }
        }
        /// <summary>
        /// Reads the current combo item but writes only the preselection for the next fill. Valid
        /// only where the items are MirevelDeviceInfo, that is, not in Slot mode.
        /// </summary>
        public MirevelDeviceTyp SelectedDevice {
            get {
                MirevelDeviceInfo deviceInfo = (MirevelDeviceInfo)PART_comboDeviceTyp.SelectedItem;
                return deviceInfo.Typ;
            }
            set {
                this._deviceTypChildLastAdded = value;
            }
        }
        /// <summary>
        /// Maps the selected text back to a slot by comparing it with each slot's ToText form. Only
        /// four slots are recognised, and anything else, including no selection, gives None. The
        /// setter only stores the preselection for FillSlotsList.
        /// </summary>
        public MirevelSlot SelectedSlot {
            get {
                if ((string)PART_comboDeviceTyp.SelectedItem == MirevelSlot.Altonika.ToText()) {
                    return MirevelSlot.Altonika;
                }
                if ((string)PART_comboDeviceTyp.SelectedItem == MirevelSlot.ET_01.ToText()) {
                    return MirevelSlot.ET_01;
                }
                if ((string)PART_comboDeviceTyp.SelectedItem == MirevelSlot.Leonard.ToText()) {
                    return MirevelSlot.Leonard;
                }
                if ((string)PART_comboDeviceTyp.SelectedItem == MirevelSlot.Strelec.ToText()) {
                    return MirevelSlot.Strelec;
                }
                return MirevelSlot.None;
            }
            set {
                this._deviceSlotLastAdded = value;
            }
        }
        public MirevelDeviceModel SelectedTemplate {
            get {
                return this._selectedTemplate;
            }
        }

        /// <summary>
        /// Uses the RCD box for the Rcd kind and the partition box otherwise; FillRcdSpecific
        /// relies on this routing.
        /// </summary>
        public int Addr {
            get {
                if (this.Typ == DeviceTreeItemTyp.Rcd) {
                    return this.PART_textEditRcdAddr.Text.ToIntEx(10);
                }
                return this.PART_textEditRazdelAddr.Text.ToIntEx(10);
            }
            set {
                if (this.Typ == DeviceTreeItemTyp.Rcd) {
                    this.PART_textEditRcdAddr.Text = value.ToStringEx();
                    return;
                }
                this.PART_textEditRazdelAddr.Text = value.ToStringEx();
            }
        }
        /// <summary>
        /// The setter rebuilds the items as 1..value and selects the first, so the getter's index+1
        /// is the chosen count: setting 3 and picking "2" returns 2. With no selection the getter
        /// gives 0.
        /// </summary>
        public int CountRcd {
            get {
                return PART_comboRcdCount.SelectedIndex + 1;
            }
            set {
                PART_comboRcdCount.Items.Clear();
                for (int i = 0; i < value; i++) {
                    PART_comboRcdCount.Items.Add((i + 1).ToString());
                }
                PART_comboRcdCount.SelectedIndex = 0;
            }
        }
        public int Razdel {
            get {
                return this.PART_textEditRazdel.Text.ToIntEx(10);
            }
            set {
                this.PART_textEditRazdel.Text = value.ToStringEx();
            }
        }
        /// <summary>
        /// Read only by Window_Loaded for the Rcd list; IsSkpExcludedFromList covers every type
        /// other than the four named ones.
        /// </summary>
        public bool IsSmkuExcludedFromList {
            get; set;
        }
        public bool IsUpsExcludedFromList {
            get; set;
        }
        public bool IsKdExcludedFromList {
            get; set;
        }
        public bool IsSkpExcludedFromList {
            get; set;
        }
        public bool IsRzeExcludedFromList {
            get; set;
        }
        /// <summary>
        /// Default address/count pairs that FillRcdSpecific copies per selected type; the Skp pair
        /// also serves RZE and any unlisted type.
        /// </summary>
        public int SkpAddr {
            get; set;
        }
        public int SkpCount {
            get; set;
        }
        public int SmkuAddr {
            get; set;
        }
        public int SmkuCount {
            get; set;
        }
        public int UpsAddr {
            get; set;
        }
        public int UpsCount {
            get; set;
        }

        /// <summary>
        /// The preselections start as Unknow/None, so the fill methods fall back to the first entry
        /// unless a setter overrides them.
        /// </summary>
        public WindowAddPart(DeviceTreeItemTyp typ, MirevelDeviceTyp deviceTyp) {
            this._selectedTemplate = null;

            InitializeComponent();

            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;
            this._typ = typ;
            this._deviceTyp = deviceTyp;
            this._deviceTypChildLastAdded = MirevelDeviceTyp.Unknow;
            this._deviceSlotLastAdded = MirevelSlot.None;
            this.IsSmkuExcludedFromList = false;
            this.IsUpsExcludedFromList = false;
            this.IsKdExcludedFromList = false;
            this.IsSkpExcludedFromList = false;
            this.IsRzeExcludedFromList = false;
        }

        /// <summary>
        /// Hides all three optional panels, then fills the combo and shows the panel for the item
        /// kind; GroupRele leaves the combo empty and every panel hidden.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            PART_comboDeviceTyp.Items.Clear();
            PART_stackPanelSerial.Visibility = Visibility.Collapsed;
            PART_stackPanelPartition.Visibility = Visibility.Collapsed;
            PART_stackPanelRcd.Visibility = Visibility.Collapsed;

            switch (this.Typ) {
                case DeviceTreeItemTyp.Sti: {
                        this.FillDevicesList(ThisAppSupportedDevices.GetAlone());
                        this.FillTemplatesList(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
                        PART_textEditSerial.Focus();
                        PART_stackPanelSerial.Visibility = Visibility.Visible;
                    }
                    break;

                case DeviceTreeItemTyp.Razdel: {
                        // Children from GetChildsRs485, minus any that IsForbiddenRazdelTyp
                        // rejects for partitions.
                        List<MirevelDeviceTyp> childs = MirevelDeviceModelConst.GetChildsRs485(this._deviceTyp);
                        List<MirevelDeviceTyp> allowed = new List<MirevelDeviceTyp>();

                        foreach (MirevelDeviceTyp devTyp in childs) {
                            if (!MirevelDeviceModel.IsForbiddenRazdelTyp(devTyp)) {
                                allowed.Add(devTyp);
                            }
                        }
                        this.FillDevicesList(allowed);
                        this.FillTemplatesList(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
                        PART_stackPanelPartition.Visibility = Visibility.Visible;
                    }
                    break;

                case DeviceTreeItemTyp.Rcd: {
                        List<MirevelDeviceTyp> childs = MirevelDeviceModelConst.GetChildsRs485(this._deviceTyp);
                        List<MirevelDeviceTyp> allowed = new List<MirevelDeviceTyp>();

                        // A child is kept unless its own exclusion flag is set; the final branch
                        // applies the Skp flag to all remaining types.
                        foreach (MirevelDeviceTyp devTyp in childs) {
                            if (devTyp == MirevelDeviceTyp.SMKU_02_Prof) {
                                if (this.IsSmkuExcludedFromList) {
                                    continue;
                                }
                                allowed.Add(devTyp);
                            } else if (devTyp == MirevelDeviceTyp.Stemax_UPS122) {
                                if (this.IsUpsExcludedFromList) {
                                    continue;
                                }
                                allowed.Add(devTyp);
                            } else if (devTyp == MirevelDeviceTyp.Mirag_KD_04) {
                                if (this.IsKdExcludedFromList) {
                                    continue;
                                }
                                allowed.Add(devTyp);
                            } else if (devTyp == MirevelDeviceTyp.Stemax_RZE_Livi) {
                                if (this.IsRzeExcludedFromList) {
                                    continue;
                                }
                                allowed.Add(devTyp);
                            } else {
                                if (this.IsSkpExcludedFromList) {
                                    continue;
                                }
                                allowed.Add(devTyp);
                            }
                        }
                        this.FillDevicesList(allowed);
                        // The RCD defaults and the templates both follow the type that
                        // FillDevicesList preselected.
                        this.FillRcdSpecific(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
                        this.FillTemplatesList(MirevelDevices.GetTyp(PART_comboDeviceTyp.SelectedItem.ToString()));
                        PART_stackPanelRcd.Visibility = Visibility.Visible;
                    }
                    break;

                case DeviceTreeItemTyp.Slot:
                    // Slot mode lists plain strings and hides the templates, so no template
                    // manager is built and OkClick skips template handling.
                    this.FillSlotsList(MirevelDeviceModelConst.GetSlots(this._deviceTyp));
                    PART_stackPanelTemplates.Visibility = Visibility.Collapsed;
                    break;

                case DeviceTreeItemTyp.GroupRele:
                    break;
            }
        }

        /// <summary>
        /// Refreshes the templates (and RCD defaults) only when a previous text exists and differs
        /// from the new item; Window_Loaded fills these lists itself for the first selection. Slot
        /// mode never refreshes.
        /// </summary>
        private void PART_comboDeviceTyp_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.Typ != DeviceTreeItemTyp.Slot) {
                string tx = (sender as ComboBox).Text;              // прежде выбранное значение
                string ti = "";
                if ((sender as ComboBox).SelectedItem != null) {
                    ti = (sender as ComboBox).SelectedItem.ToString();  // реально выбранное значение

                    if ((ti != tx) && (tx != "")) {
                        if (this.Typ == DeviceTreeItemTyp.Rcd) {
                            this.FillRcdSpecific(MirevelDevices.GetTyp(ti));
                        }
                        this.FillTemplatesList(MirevelDevices.GetTyp(ti));
                    }
                }
            }

            // Keeps focus on the serial box after each selection change in Sti mode.
            if (this.Typ == DeviceTreeItemTyp.Sti) {
                PART_textEditSerial.Focus();
            }
        }
        /// <summary>
        /// Adds one MirevelDeviceInfo per type and selects the hinted one, else the first. A null
        /// or empty list returns before clearing anything.
        /// </summary>
        private void FillDevicesList(List<MirevelDeviceTyp> list) {
            if ((list == null) || (list.Count < 1)) {
                return;
            }
            PART_comboDeviceTyp.Items.Clear();
            MirevelDeviceInfo defaultSelectItem = null;
            foreach (var typ in list) {
                MirevelDeviceInfo info = new MirevelDeviceInfo(typ);
                PART_comboDeviceTyp.Items.Add(info);
                if (this._deviceTypChildLastAdded == typ) {
                    defaultSelectItem = info;
                }
            }
            if (defaultSelectItem == null) {
                defaultSelectItem = (MirevelDeviceInfo)PART_comboDeviceTyp.Items[0];
            }
            PART_comboDeviceTyp.SelectedItem = defaultSelectItem;
        }
        /// <summary>
        /// Same selection rule as FillDevicesList, but using slot display strings, which are
        /// matched by string equality.
        /// </summary>
        private void FillSlotsList(List<MirevelSlot> list) {
            if ((list == null) || (list.Count < 1)) {
                return;
            }
            PART_comboDeviceTyp.Items.Clear();
            string defaultSelectItem = null;
            foreach (var typ in list) {
                PART_comboDeviceTyp.Items.Add(typ.ToText());

                if (this._deviceSlotLastAdded == typ) {
                    defaultSelectItem = typ.ToText();
                }
            }
            if (defaultSelectItem == null) {
                defaultSelectItem = (string)PART_comboDeviceTyp.Items[0];
            }
            PART_comboDeviceTyp.SelectedItem = defaultSelectItem;
        }

        /// <summary>
        /// With no saved templates, the checkbox is unchecked and disabled and a single placeholder
        /// is shown, so OkClick ignores templates. Otherwise the checkbox restores the saved apply
        /// flag, and the saved name is selected if present, else the first. That name is written
        /// back to Program.Config at once: if the saved name is missing from A,B, then A is
        /// selected and stored.
        /// </summary>
        private void FillTemplatesList(MirevelDeviceTyp typDevice) {
            this._templateManager = new MirevelTemplatesManager(typDevice, this.Typ);
            PART_comboTemplates.Items.Clear();
            if (this._templateManager.Models.Count < 1) {
                PART_checkBoxTemplate.IsChecked = false;
                PART_checkBoxTemplate.IsEnabled = false;
                PART_comboTemplates.Items.Add("Нет сохраненных шаблонов");
                PART_comboTemplates.SelectedIndex = 0;
                PART_comboTemplates.IsEnabled = false;
            } else {
                PART_checkBoxTemplate.IsChecked = Program.Config.AddPartTemplateIsApply;
                PART_checkBoxTemplate.IsEnabled = true;

                PART_comboTemplates.IsEnabled = true;

                var _defaultSelectItem = "";
                foreach (var item in this._templateManager.Models) {
                    PART_comboTemplates.Items.Add(item.TemplateName);

                    if (Program.Config.AddPartTemplateName == item.TemplateName) {
                        _defaultSelectItem = item.TemplateName;
                    }
                }
                if (_defaultSelectItem == "") {
                    _defaultSelectItem = (string)PART_comboTemplates.Items[0];
                }
                Program.Config.AddPartTemplateName = _defaultSelectItem;
                PART_comboTemplates.SelectedItem = _defaultSelectItem;
            }
        }

        /// <summary>
        /// RZE reuses the Skp address but is fixed at one RCD; any unlisted type uses the Skp pair.
        /// </summary>
        private void FillRcdSpecific(MirevelDeviceTyp typDevice) {
            if (typDevice == MirevelDeviceTyp.SMKU_02_Prof) {
                this.Addr = this.SmkuAddr;
                this.CountRcd = this.SmkuCount;
            } else if (typDevice == MirevelDeviceTyp.Stemax_UPS122) {
                this.Addr = this.UpsAddr;
                this.CountRcd = this.UpsCount;
            } else if (typDevice == MirevelDeviceTyp.Stemax_RZE_Livi) {
                this.Addr = this.SkpAddr;
                this.CountRcd = 1;
            } else {
                this.Addr = this.SkpAddr;
                this.CountRcd = this.SkpCount;
            }
        }

        /// <summary>
        /// Outside Slot mode, and only when templates exist, the selected name is always saved; the
        /// apply flag and SelectedTemplate are set only when the box is checked. Setting
        /// DialogResult closes the dialog with true.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e) {
            if ((this.Typ != DeviceTreeItemTyp.Slot) && (PART_checkBoxTemplate.IsEnabled)) {
                Program.Config.AddPartTemplateIsApply = false;
                Program.Config.AddPartTemplateName = PART_comboTemplates.SelectedItem.ToString();
                if (PART_checkBoxTemplate.IsChecked == true) {
                    this._selectedTemplate = this._templateManager.Search(Program.Config.AddPartTemplateName);
                    Program.Config.AddPartTemplateIsApply = true;
                }
            }
            DialogResult = true;
        }
        /// <summary>
        /// Return acts as OK; the null arguments are harmless because OkClick does not read them.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.OkClick(null, null);
            }
        }
    }
}
