/*
 * Shows the Bluetooth settings for a device model. Assigning the Model dependency property runs
 * OnModelPropertyChanged, which passes the new model to SetModel. The control creates one
 * BluetoothViewModel and keeps it for every model, pointing it at each new model rather than
 * replacing it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Interaction logic for BluetoothControl.xaml
    /// </summary>
    public partial class BluetoothControl : UserControl
    {
        private BluetoothViewModel _bluetoothViewModel;


        #region DependencyProperty

        //Значение по умолчанию самого свойства
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }

        //Что делать когда зависимострное свойство изменилось
        private static void OnModelPropertyChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as BluetoothControl).SetModel(model);
        }

        //Регистрируем наше свойство как зависимостное
        static BluetoothControl()
        {
            // The metadata has no default value, so Model starts out null and the view stays
            // unbound until a model is assigned.
            ModelProperty =
        DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(BluetoothControl),
        new PropertyMetadata(
            new PropertyChangedCallback(OnModelPropertyChanged)));

        }

        //Задаём источник данных модели контрола 
        public static DependencyProperty ModelProperty;
        #endregion

        #region Constructor
        public BluetoothControl()
        {
            InitializeComponent();
            _bluetoothViewModel = new BluetoothViewModel();
        }
        #endregion

        private void SetModel(MirevelDeviceModel model)
        {
            // DataContext is cleared first, so a null model leaves the view unbound. For a real
            // model, the view model is reloaded before it becomes the DataContext, so the bindings
            // read the new model's values.
            DataContext = null;
            if (model != null)
            {
                _bluetoothViewModel.ApplyViewModel(model);
                DataContext = _bluetoothViewModel;
            }
        }
    }
}
