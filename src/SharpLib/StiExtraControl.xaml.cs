/*
 * A WPF user control that shows the extra device settings for the MirevelDeviceModel given to its
 * Model dependency property. Setting Model runs OnModelPropertyChanged and then SetModel, which
 * fills one shared StiExtraViewModel from the model and makes it the DataContext. The refresh
 * button opens a modal read window for RefreshNets and, once it closes, has every nets row reapply
 * the same model.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Вкладка "Дополнительно": основные параметры устройства (StiExtraViewModel) и состояние
    /// сетей модема (StiNetsViewModel), которое обновляется чтением диагностики
    /// </summary>
    public partial class StiExtraControl : UserControl
    {
        /// <summary>
        /// Made once in the constructor and reused for every model, so the data bound to the
        /// control always comes from this one object.
        /// </summary>
        private StiExtraViewModel _stiExtraViewModel;

        /// <summary>
        /// The changed callback runs for both bindings and direct assignment, so every change of
        /// Model goes through SetModel.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(StiExtraControl), new PropertyMetadata(OnModelPropertyChanged));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public StiExtraControl()
        {
            InitializeComponent();
            // Один объект на все модели: строки с элементами правки создаются один раз
            _stiExtraViewModel = new StiExtraViewModel();
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as StiExtraControl).SetModel(model);
        }

        private void SetModel(MirevelDeviceModel model)
        {
            // Clearing first leaves the control unbound when the model is null, and makes WPF
            // refresh the bindings when the same view model is set again.
            DataContext = null;
            if (model != null)
            {
                // Filled from the new model before it becomes the DataContext, so the bindings
                // never see a half-filled object.
                _stiExtraViewModel.ApplyViewModel(model);
                DataContext = _stiExtraViewModel;
            }
        }

        // Чтение состояния сетей из устройства
        private void PART_buttonRefreshNets_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = Model;
            if (model == null)
            {
                WindowMessageBox.ShowError("Не выбрано устройство");
                return;
            }

            WindowWriteReadBase window = new WindowWriteReadBase(DeviceBaseOperation.RefreshNets, model);
            // ShowDialog blocks until the read window closes, so the rows below read the model
            // only after the read has finished or failed.
            window.ShowDialog();

            // Строки сетей перечитывают прочитанный блок модема
            foreach (StiNetsViewModel netsViewModel in _stiExtraViewModel.StiNetsViewModelColl)
            {
                // Rows are updated whether or not the read succeeded, and they show whatever the
                // model holds at that point.
                netsViewModel.ApplyViewModel(model);
            }
        }
    }
}
