/*
 * Backs one notification channel type on the notifications tab: a list row with name, position and
 * check box, plus a Props collection of editor rows bound back to this object. The constructor
 * builds the rows once for the channel type. ApplyViewModel later attaches a device model and
 * raises change notices so every bound editor rereads its value. Each getter returns an empty
 * string until a model and the needed config block exist. Each setter writes into that block and
 * marks it dirty only when the value really changes. Picking the last provider list entry opens
 * the provider editor instead of storing a value.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace SharpLib
{
    /// <summary>
    /// Канал оповещения на вкладке оповещений (NotifyControl): строка списка каналов (Name, Index,
    /// IsChecked) и параметры канала (Props). Один объект на тип канала; ApplyViewModel
    /// привязывает его к модели, строки параметров создаются один раз в конструкторе.
    /// </summary>
    public class NotifyConnectViewModel : ModuleNotifyBase
    {
        // Последняя строка списка операторов ComboCellProvidersEdtbl
        private const string PROVIDERS_EDIT = "Настроить...";

        private StiType _typ;
        private int _index;
        private bool _isChecked;
        /// <summary>
        /// Null until ApplyViewModel runs; every getter and setter checks it first.
        /// </summary>
        private MirevelDeviceModel _model;
        private NotifyTyp _notifyTyp;
        private ObservableCollection<ConfgListItem> _props;
        /// <summary>
        /// Kept so ProvidersEdit can rebuild their item lists. _comboProvider2 is created only for
        /// the TCP/IP channel.
        /// </summary>
        private ComboCellProvidersEdtbl _comboProvider1;
        private ComboCellProvidersEdtbl _comboProvider2;

        /// <summary>
        /// Название канала
        /// </summary>
        public string Name
        {
            get { return Attributes.ToText(_typ); }
        }

        /// <summary>
        /// Позиция в списке каналов (Tag флажка)
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Канал выбран: запоминается в дереве устройства и выбирается при следующем показе
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // Only checking records the choice. Unchecking leaves the saved type as it is, and
                // for NotifyTyp.Module nothing is stored.
                if (value && _model != null)
                {
                    if (_notifyTyp == NotifyTyp.Device)
                        _model.TreeStructure.StiTypeSaved = _typ;
                    else if (_notifyTyp == NotifyTyp.Slot)
                        _model.TreeStructure.StiTypeSavedForSlot = _typ;
                }
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Параметры канала
        /// </summary>
        public ObservableCollection<ConfgListItem> Props
        {
            get { return _props; }
        }

        #region Параметры канала TCP/IP (блок сообщений и блок имен серверов)

        /// <summary>
        /// Основной адрес сервера: IP-адрес или имя
        /// </summary>
        public string ServerMain
        {
            // Both server addresses go through DnsGetAddress with first argument 1. The second
            // index picks the main address (0) or the reserve address (1).
            get { return _model == null ? "" : _model.DnsGetAddress(1, 0); }
            set
            {
                // A null pushed by the binding is ignored, so the stored address is not cleared.
                if (value == null || _model == null)
                    return;
                _model.DnsSetAddress(1, 0, value);
            }
        }

        /// <summary>
        /// Резервный адрес сервера: IP-адрес или имя
        /// </summary>
        public string ServerReserve
        {
            get { return _model == null ? "" : _model.DnsGetAddress(1, 1); }
            set
            {
                if (value == null || _model == null)
                    return;
                _model.DnsSetAddress(1, 1, value);
            }
        }

        /// <summary>
        /// Оператор SIM-карты 1
        /// </summary>
        public string Provider1
        {
            // SIM 1 and SIM 2 map to Isp[0] and Isp[1] of the Mi block.
            get { return ProviderGet(0); }
            set { ProviderSet(0, value); }
        }

        /// <summary>
        /// Оператор SIM-карты 2
        /// </summary>
        public string Provider2
        {
            get { return ProviderGet(1); }
            set { ProviderSet(1, value); }
        }

        #endregion

        #region Параметры канала SMS (блок SMS)

        /// <summary>
        /// Phones 1 to 4 map to Phones[0] to Phones[3] of the SMS block.
        /// </summary>
        public string SmsPhone1
        {
            get { return SmsPhoneGet(0); }
            set { SmsPhoneSet(0, value); }
        }

        public string SmsPhone2
        {
            get { return SmsPhoneGet(1); }
            set { SmsPhoneSet(1, value); }
        }

        public string SmsPhone3
        {
            get { return SmsPhoneGet(2); }
            set { SmsPhoneSet(2, value); }
        }

        public string SmsPhone4
        {
            get { return SmsPhoneGet(3); }
            set { SmsPhoneSet(3, value); }
        }

        #endregion

        #region Параметры канала TCP/IP модуля (блок сообщений модуля)

        /// <summary>
        /// Основной IP-адрес сервера модуля
        /// </summary>
        public string MarsServerMain
        {
            get { return MarsServerGet(0); }
            set { MarsServerSet(0, value); }
        }

        /// <summary>
        /// Резервный IP-адрес сервера модуля
        /// </summary>
        public string MarsServerReserve
        {
            get { return MarsServerGet(1); }
            set { MarsServerSet(1, value); }
        }

        /// <summary>
        /// Оператор SIM-карты модуля
        /// </summary>
        public string MarsProvider
        {
            get { return (_model == null || _model.Config.BlockMiMars == null) ? "" : _model.Config.BlockMiMars.Provider; }
            set
            {
                if (value == null || _model == null || _model.Config.BlockMiMars == null)
                    return;
                // Choosing the edit entry opens the provider editor and leaves the stored provider
                // unchanged.
                if (value == PROVIDERS_EDIT)
                    ProvidersEdit();
                else if (_model.Config.BlockMiMars.Provider != value)
                {
                    _model.Config.BlockMiMars.Provider = value;
                    _model.Config.BlockMiMars.IsDirty = true;
                }
            }
        }

        #endregion

        public NotifyConnectViewModel(StiType typ)
        {
            _typ = typ;
            // Treated as a device channel until ApplyViewModel supplies the real owner.
            _notifyTyp = NotifyTyp.Device;
            _props = new ObservableCollection<ConfgListItem>();

            // Channel types other than these five get an empty Props collection.
            if (typ == StiType.TcpIp)
            {
                // Allows 63 characters for an address or host name. The module channel below
                // allows 15, enough for a dotted IPv4 address such as 255.255.255.255.
                AddTextRow("ServerMain", 63, "Адрес сервера (IP-адрес или имя), основной");
                AddTextRow("ServerReserve", 63, "Адрес сервера (IP-адрес или имя), резервный");
                _comboProvider1 = AddProviderRow("Provider1", "Оператор SIM-карты 1");
                _comboProvider2 = AddProviderRow("Provider2", "Оператор SIM-карты 2");
            }
            else if (typ == StiType.TcpIpMars)
            {
                AddTextRow("MarsServerMain", 15, "Адрес сервера (IP-адрес), основной");
                AddTextRow("MarsServerReserve", 15, "Адрес сервера (IP-адрес), резервный");
                _comboProvider1 = AddProviderRow("MarsProvider", "Оператор SIM-карты");
            }
            else if (typ == StiType.Sms)
            {
                // Rows are bound to SmsPhone1 upward, so DeviceBlockSms.PHONES_COUNT has to stay
                // within the four SmsPhone properties. Each row is limited to PHONE_SIZE
                // characters.
                for (int i = 1; i <= DeviceBlockSms.PHONES_COUNT; i++)
                    AddTextRow("SmsPhone" + i, DeviceBlockSms.PHONE_SIZE, "Номер телефона для SMS " + i);
            }
            else if (typ == StiType.Data)
            {
                // Data and voice channels show only a hint, because their numbers are set on other
                // tabs.
                _props.Add(new ConfgListItem("", "Номера телефонов", new TextBlock { Text = "задаются на вкладке 'Передача данных'" }, ""));
            }
            else if (typ == StiType.Voice)
            {
                _props.Add(new ConfgListItem("", "Номера телефонов", new TextBlock { Text = "задаются на вкладке 'Голосовая связь'" }, ""));
            }
        }

        // Строка параметра: поле ввода, привязанное к свойству path
        private void AddTextRow(string path, int maxLength, string name)
        {
            TextBox textBox = new TextBox();
            // Binding to this object's own property routes every edit through the getters and
            // setters above into the model.
            textBox.SetBinding(TextBox.TextProperty, new Binding(path) { Source = this });
            textBox.MaxLength = maxLength;
            _props.Add(new ConfgListItem("", name, textBox, ""));
        }

        // Строка параметра: список операторов, привязанный к свойству path
        private ComboCellProvidersEdtbl AddProviderRow(string path, string name)
        {
            ComboCellProvidersEdtbl combo = new ComboCellProvidersEdtbl();
            // TwoWay is set explicitly so a selection in the combo reaches the provider setter.
            combo.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding(path) { Source = this, Mode = BindingMode.TwoWay });
            _props.Add(new ConfgListItem("", name, combo, ""));
            return combo;
        }

        /// <summary>
        /// Привязать к модели: idx - позиция в списке каналов, isChecked - канал выбран
        /// </summary>
        public void ApplyViewModel(int idx, MirevelDeviceModel model, NotifyTyp notifyTyp, bool isChecked)
        {
            _index = idx;
            _model = model;
            _notifyTyp = notifyTyp;
            // Assigned to the field and not to IsChecked, so rebinding does not overwrite the
            // saved channel type in the device tree.
            _isChecked = isChecked;

            // Every property is announced, including those of other channel types, because
            // ApplyViewModel may switch the model and every bound editor must reread its value.
            OnPropertyChanged("Name");
            OnPropertyChanged("Index");
            OnPropertyChanged("IsChecked");
            OnPropertyChanged("ServerMain");
            OnPropertyChanged("ServerReserve");
            OnPropertyChanged("Provider1");
            OnPropertyChanged("Provider2");
            for (int i = 1; i <= DeviceBlockSms.PHONES_COUNT; i++)
                OnPropertyChanged("SmsPhone" + i);
            OnPropertyChanged("MarsServerMain");
            OnPropertyChanged("MarsServerReserve");
            OnPropertyChanged("MarsProvider");
        }

        private string ProviderGet(int isp)
        {
            if (_model == null || _model.Config.BlockMi == null)
                return "";
            return _model.Config.BlockMi.Isp[isp].Provider;
        }

        private void ProviderSet(int isp, string value)
        {
            if (value == null || _model == null || _model.Config.BlockMi == null)
                return;
            if (value == PROVIDERS_EDIT)
            {
                // Правка списка операторов; выбор в блоке остается прежним
                ProvidersEdit();
                return;
            }
            // Comparing first means that reselecting the same provider does not mark the block
            // dirty.
            if (_model.Config.BlockMi.Isp[isp].Provider != value)
            {
                _model.Config.BlockMi.Isp[isp].Provider = value;
                _model.Config.BlockMi.IsDirty = true;
            }
        }

        private string SmsPhoneGet(int index)
        {
            return (_model == null || _model.Config.BlockSms == null) ? "" : _model.Config.BlockSms.Phones[index];
        }

        private void SmsPhoneSet(int index, string value)
        {
            if (value == null || _model == null || _model.Config.BlockSms == null)
                return;
            // Only a changed number sets IsDirty on the SMS block.
            if (_model.Config.BlockSms.Phones[index] != value)
            {
                _model.Config.BlockSms.Phones[index] = value;
                _model.Config.BlockSms.IsDirty = true;
            }
        }

        private string MarsServerGet(int index)
        {
            // Reads the text form of the IP address in Points[index]: index 0 is the main server
            // and index 1 is the reserve.
            return (_model == null || _model.Config.BlockMiMars == null) ? "" : _model.Config.BlockMiMars.Points[index].Ip.Text;
        }

        private void MarsServerSet(int index, string value)
        {
            if (value == null || _model == null || _model.Config.BlockMiMars == null)
                return;
            // Edits the address text in place and marks the module block dirty only on a real
            // change.
            IpAddr ip = _model.Config.BlockMiMars.Points[index].Ip;
            if (ip.Text != value)
            {
                ip.Text = value;
                _model.Config.BlockMiMars.IsDirty = true;
            }
        }

        private void ProvidersEdit()
        {
            WindowProviders window = new WindowProviders();
            // ShowDialog blocks until the editor closes, so the combos are rebuilt from the edited
            // list afterwards.
            window.ShowDialog();

            // У канала TCP/IP модуля один оператор (_comboProvider1)
            _comboProvider1.RebuildComboContent();
            if (_comboProvider2 != null)
                _comboProvider2.RebuildComboContent();
            // Raising all three provider properties makes each combo reselect the stored provider,
            // replacing the edit entry the user picked.
            OnPropertyChanged("Provider1");
            OnPropertyChanged("Provider2");
            OnPropertyChanged("MarsProvider");
        }
    }
}
