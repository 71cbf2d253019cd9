/*
 * Shows the connection channels of a device as a list of view models, one row per channel type.
 * Assigning Model triggers OnModelPropertyChanged and then SetModel. SetModel picks the channel
 * types from NotifyTyp, reuses one cached NotifyConnectViewModel per type, applies each one with
 * its row position and a selection flag, and rebinds DataContext to the same collection. When a
 * checkbox is checked, CheckBox_Checked reads its Tag as a row position and makes that row the
 * current item of the collection's default view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Компонент отображения параметров модуля оповещения или кроссплаты
    /// </summary>
    public partial class NotifyControl : UserControl
    {
        /// <summary>
        /// Created once in the constructor and afterwards only cleared and refilled, so
        /// StiConnectViewModelColl and anything bound to it always refer to the same object.
        /// </summary>
        private ObservableCollection<NotifyConnectViewModel> _stiConnectViewModelColl;
        /// <summary>
        /// Each channel type has one lazily created view model that survives model changes, so a
        /// type that appears again reuses its instance and is re-applied through ApplyViewModel.
        /// </summary>
        private NotifyConnectViewModel _viewModel_TcpIp;
        private NotifyConnectViewModel _viewModel_TcpIpMars;
        private NotifyConnectViewModel _viewModel_Data;
        private NotifyConnectViewModel _viewModel_Sms;
        private NotifyConnectViewModel _viewModel_Voice;
        private NotifyConnectViewModel _viewModel_Ethernet;
        private NotifyConnectViewModel _viewModel_EthernetWifi;
        private NotifyConnectViewModel _viewModel_Telecom;
        private NotifyConnectViewModel _viewModel_Tranzit;
        #region Public Fields
        /// <summary>
        /// Регистрация свойства зависимости "компонент, связанный с моделью"
        /// </summary>
        public static DependencyProperty ModelProperty;
        #endregion

        #region Public Properties
        /// <summary>
        /// Интерфейс устройства
        /// </summary>
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        /// <summary>
        /// Виртуальная модель данных компонента со списком каналов
        /// </summary>
        public ObservableCollection<NotifyConnectViewModel> StiConnectViewModelColl => _stiConnectViewModelColl;
        /// <summary>
        /// Тип оповещения
        /// </summary>
        public NotifyTyp NotifyTyp { get; set; }
        #endregion

        #region Ctor
        /// <summary>
        /// Статический конструктор
        /// </summary>
        static NotifyControl()
        {
            // Every new value of Model, including one set by a binding, runs through
            // OnModelPropertyChanged into SetModel.
            ModelProperty = DependencyProperty.Register("Model",
                                                        typeof (MirevelDeviceModel),
                                                        typeof (NotifyControl),
                                                        new PropertyMetadata(OnModelPropertyChanged));
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        public NotifyControl()
        {
            // NotifyTyp is read only inside SetModel, so it must be set before Model is assigned;
            // changing it later takes effect only on the next Model change.
            NotifyTyp = NotifyTyp.Device;
            InitializeComponent();
            _stiConnectViewModelColl = new ObservableCollection<NotifyConnectViewModel>();
        }

        /// <summary>
        /// Изменение свойства "Модель данных"
        /// </summary>
        /// <param name="sender">Объект</param>
        /// <param name="e">параметры события</param>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is null when Model is cleared, and SetModel then leaves the list empty and
            // DataContext null.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as NotifyControl).SetModel(model);
        }

        /// <summary>
        /// Задать интерфейс устройства
        /// </summary>
        /// <param name="model">Интерфейс устройства</param>
        private void SetModel(MirevelDeviceModel model)
        {
            // The view stays detached while the list is rebuilt and is reattached only at the end;
            // with a null model it stays detached.
            DataContext = null;
            _stiConnectViewModelColl.Clear();
            if ( model != null )
            {
                List<StiType> lst;
                StiType stiSel;
                // Slot mode offers Ethernet and Telecom and preselects the saved slot type, or
                // Ethernet when the saved type is Unknown. If the saved type is neither of these,
                // no row gets the selected flag.
                if (NotifyTyp == NotifyTyp.Slot)
                {
                    lst = new List<StiType>
                    {
                        StiType.Ethernet,
                        StiType.Telecom,
                    };
                    stiSel = (model.TreeStructure.StiTypeSavedForSlot != StiType.Unknown
                                  ? model.TreeStructure.StiTypeSavedForSlot
                                  : StiType.Ethernet);
                }
                else if (NotifyTyp == NotifyTyp.Module)
                {
                    lst = new List<StiType>
                          {
                              StiType.TcpIpMars,
                          };
                    // Module mode lists only TcpIpMars, so that single row is always the selected
                    // one.
                    stiSel = lst[0];
                }
                else
                {
                    // The device type decides which channels are listed. The saved type is
                    // preselected, otherwise the first listed type. For an empty list stiSel is
                    // Unknown, the loop adds nothing, and DataContext is bound to an empty
                    // collection.
                    lst = MirevelDeviceModelConst.GetStiTypes(model.Typ);
                    stiSel = (model.TreeStructure.StiTypeSaved != StiType.Unknown
                                  ? model.TreeStructure.StiTypeSaved
                                  : (lst.Count > 0 ? lst[0] : StiType.Unknown));
                }
                // idx advances only when a row is added, so each view model gets its own position
                // in the collection, starting at 0.
                int idx = 0;
                foreach (var item in lst)
                {
                    NotifyConnectViewModel vievModel = null;
                    if ( item == StiType.TcpIp )
                    {
                        if ( _viewModel_TcpIp == null )
                            _viewModel_TcpIp = new NotifyConnectViewModel(StiType.TcpIp);
                        vievModel = _viewModel_TcpIp;
                    }
                    else if ( item == StiType.TcpIp2 )
                    {
                    }
                    else if ( item == StiType.TcpIpMars )
                    {
                        if (_viewModel_TcpIpMars == null)
                            _viewModel_TcpIpMars = new NotifyConnectViewModel(StiType.TcpIpMars);
                        vievModel = _viewModel_TcpIpMars;
                    }
                    else if ( item == StiType.Data )
                    {
                        if ( _viewModel_Data == null )
                            _viewModel_Data = new NotifyConnectViewModel(StiType.Data);
                        vievModel = _viewModel_Data;
                    }
                    else if ( item == StiType.Sms )
                    {
                        if (_viewModel_Sms == null)
                            _viewModel_Sms = new NotifyConnectViewModel(StiType.Sms);
                        vievModel = _viewModel_Sms;
                    }
                    else if ( item == StiType.Voice )
                    {
                        if (_viewModel_Voice == null)
                            _viewModel_Voice = new NotifyConnectViewModel(StiType.Voice);
                        vievModel = _viewModel_Voice;
                    }
                    else if ( item == StiType.Ethernet )
                    {
                        if ( _viewModel_Ethernet == null )
                            _viewModel_Ethernet = new NotifyConnectViewModel(StiType.Ethernet);
                        vievModel = _viewModel_Ethernet;
                    }
                    else if (item == StiType.EthernetWifi)
                    {
                        if (_viewModel_EthernetWifi == null)
                            _viewModel_EthernetWifi = new NotifyConnectViewModel(StiType.EthernetWifi);
                        vievModel = _viewModel_EthernetWifi;
                    }
                    else if ( item == StiType.Telecom )
                    {
                        if ( _viewModel_Telecom == null )
                            _viewModel_Telecom = new NotifyConnectViewModel(StiType.Telecom);
                        vievModel = _viewModel_Telecom;
                    }
                    else if ( item == StiType.Tranzit )
                    {
                        if (_viewModel_Tranzit == null)
                            _viewModel_Tranzit = new NotifyConnectViewModel(StiType.Tranzit);
                        vievModel = _viewModel_Tranzit;
                    }
                    // Types without a cache branch leave vievModel null and are skipped without
                    // using up an index. For example, the list [TcpIp, TcpIp2, Data] yields TcpIp
                    // at 0 and Data at 1.
                    if (vievModel != null)
                    {
                        // Each view model gets its position, the model, the mode and whether it is
                        // the preselected type. Rows are added in the order of lst.
                        vievModel.ApplyViewModel(idx, model, NotifyTyp, item == stiSel);
                        idx++;
                        _stiConnectViewModelColl.Add(vievModel);
                    }
                }
                // The collection is bound even when it is empty, which happens for a non-null
                // model whose list produced no rows.
                DataContext = StiConnectViewModelColl;
            }
        }
        #endregion

        /// <summary>
        /// Установка свойства "Включено"
        /// </summary>
        /// <param name="sender">Объект</param>
        /// <param name="e">параметры события</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // A sender that is not a CheckBox is ignored.
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                // The Tag is converted by the ToUInt32Ex extension and then used as a row position
                // in the collection.
                var idx = (int) cb.Tag.ToUInt32Ex();
                // The default view is shared by bindings to this collection that use no explicit
                // view, so moving its current item changes the current row shown by them.
                var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(_stiConnectViewModelColl);
                if ( collectionView != null )
                {
                    // Resetting to -1 first makes the next move a real position change, even when
                    // idx equals the current position.
                    collectionView.MoveCurrentToPosition(-1);
                    // An index past the end is clamped to the last row. For example, Count 3 and
                    // Tag 5 give 2; an empty collection gives 0.
                    if ( idx >= _stiConnectViewModelColl.Count )
                        idx = (_stiConnectViewModelColl.Count > 0 ? _stiConnectViewModelColl.Count - 1 : 0);
                    collectionView.MoveCurrentToPosition(idx);
                }
            }
        }
    }
}
