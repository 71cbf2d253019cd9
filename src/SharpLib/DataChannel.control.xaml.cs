/*
 * Hosts the data-channel settings panel. When the Model dependency property changes, the single
 * DataChannelViewModel created at construction is pointed at the new model and becomes the
 * DataContext. A null model leaves the DataContext empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SharpLib
{
    /// <summary>
    /// Логика взаимодействия для DataChannel.control.xaml
    /// </summary>
    public partial class DataChannelControl : UserControl
    {
        // Коллекция с данными для (отображения и) редактирования
        private DataChannelViewModel _dataChannelViewModel;

        // Связь с "верхом"
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(DataChannelControl), new PropertyMetadata(OnModelPropertyChanged));

        // Будет вызвано при распространении модели из "верху"
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as DataChannelControl).SetModel(model);
        }

        // Данные для отображения и редактирования
        public MirevelDeviceModel Model
        {
            get
            {
                return (MirevelDeviceModel)GetValue(ModelProperty);
            }
            set
            {
                SetValue(ModelProperty, value);
            }
        }

        // Создание компонента
        public DataChannelControl()
        {
            InitializeComponent();
            // One view model serves every model, so its TextBoxes and bindings are built only
            // once.
            _dataChannelViewModel = new DataChannelViewModel();
        }

        private void SetModel(MirevelDeviceModel model)
        {
            // Clearing the context before reassigning the same view model makes bound elements
            // re-read it after ApplyViewModel has refilled its collection.
            this.DataContext = null;
            if (model != null)
            {
                _dataChannelViewModel.ApplyViewModel(model);
                this.DataContext = _dataChannelViewModel;
            }
        }
    }
}
