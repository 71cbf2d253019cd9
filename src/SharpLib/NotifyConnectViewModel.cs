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
        private MirevelDeviceModel _model;
        private NotifyTyp _notifyTyp;
        private ObservableCollection<ConfgListItem> _props;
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
            get { return _model == null ? "" : _model.DnsGetAddress(1, 0); }
            set
            {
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

        public NotifyConnectViewModel(StiType typ)
        {
            _typ = typ;
            _notifyTyp = NotifyTyp.Device;
            _props = new ObservableCollection<ConfgListItem>();

            if (typ == StiType.TcpIp)
            {
                TextBox textBox = new TextBox();
                textBox.SetBinding(TextBox.TextProperty, new Binding("ServerMain") { Source = this });
                textBox.MaxLength = 63;
                _props.Add(new ConfgListItem("", "Адрес сервера (IP-адрес или имя), основной", textBox, ""));

                textBox = new TextBox();
                textBox.SetBinding(TextBox.TextProperty, new Binding("ServerReserve") { Source = this });
                textBox.MaxLength = 63;
                _props.Add(new ConfgListItem("", "Адрес сервера (IP-адрес или имя), резервный", textBox, ""));

                _comboProvider1 = new ComboCellProvidersEdtbl();
                _comboProvider1.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding("Provider1") { Source = this, Mode = BindingMode.TwoWay });
                _props.Add(new ConfgListItem("", "Оператор SIM-карты 1", _comboProvider1, ""));

                _comboProvider2 = new ComboCellProvidersEdtbl();
                _comboProvider2.SetBinding(ComboCellProvidersEdtbl.SelectedValueProperty, new Binding("Provider2") { Source = this, Mode = BindingMode.TwoWay });
                _props.Add(new ConfgListItem("", "Оператор SIM-карты 2", _comboProvider2, ""));
            }
            else if (typ == StiType.Data)
            {
                _props.Add(new ConfgListItem("", "Номера телефонов", new TextBlock { Text = "задаются на вкладке 'Передача данных'" }, ""));
            }
            else if (typ == StiType.Voice)
            {
                _props.Add(new ConfgListItem("", "Номера телефонов", new TextBlock { Text = "задаются на вкладке 'Голосовая связь'" }, ""));
            }
        }

        /// <summary>
        /// Привязать к модели: idx - позиция в списке каналов, isChecked - канал выбран
        /// </summary>
        public void ApplyViewModel(int idx, MirevelDeviceModel model, NotifyTyp notifyTyp, bool isChecked)
        {
            _index = idx;
            _model = model;
            _notifyTyp = notifyTyp;
            _isChecked = isChecked;

            OnPropertyChanged("Name");
            OnPropertyChanged("Index");
            OnPropertyChanged("IsChecked");
            OnPropertyChanged("ServerMain");
            OnPropertyChanged("ServerReserve");
            OnPropertyChanged("Provider1");
            OnPropertyChanged("Provider2");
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
            if (_model.Config.BlockMi.Isp[isp].Provider != value)
            {
                _model.Config.BlockMi.Isp[isp].Provider = value;
                _model.Config.BlockMi.IsDirty = true;
            }
        }

        private void ProvidersEdit()
        {
            WindowProviders window = new WindowProviders();
            window.ShowDialog();

            _comboProvider1.RebuildComboContent();
            _comboProvider2.RebuildComboContent();
            OnPropertyChanged("Provider1");
            OnPropertyChanged("Provider2");
        }
    }
}
