/*
 * Edits a device model through one SibGuardViewModel that is created in the constructor and
 * reused. Each change of the Model dependency property clears the DataContext, loads the new model
 * into that view model and binds it again. A null model leaves the control with no DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace DriveConfigurator
{
    /// <summary>
    /// Модуль устройства синусно/косинусного интерфейса 2
    /// </summary>
    public partial class SibGuardControl : UserControl
    {
        #region Дополнительные свойства для упрощения обращения к ним
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(SharpLib.MirevelDeviceModel), typeof(SibGuardControl), new PropertyMetadata(OnModelPropertyChanged));
        public SharpLib.MirevelDeviceModel Model
        {
            get { return (SharpLib.MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        #endregion
                
        /// <summary>
        /// Created once and reused for every model, so its identity stays the same across model
        /// switches.
        /// </summary>
        private SibGuardViewModel _sibGuardViewModel = null;  // Модель для редактирования объекта

        #region Конструктор класса
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public SibGuardControl() : base()
        {
            InitializeComponent();
            _sibGuardViewModel = new SibGuardViewModel();
        }
        #endregion

        #region Обработчик события изменения модели
        /// <summary>
        /// При изменении модели выполняем действия на текущим контролом
        /// </summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SharpLib.MirevelDeviceModel newValue = (SharpLib.MirevelDeviceModel)e.NewValue;
            SibGuardControl ctrl = sender as SibGuardControl;
            ctrl.SetModel(newValue);
        }
        /// <summary>
        /// Установить модель данных для редактирования объекта
        /// </summary>
        private void SetModel(SharpLib.MirevelDeviceModel model)
        {
            // Clearing first detaches the bindings, so that assigning the same view model instance
            // again makes them re-read every value from the newly applied model.
            this.DataContext = null; // Отключаем привязку
            if (model != null)
            {
                _sibGuardViewModel.ApplyViewModel(model);
                this.DataContext = _sibGuardViewModel; // Формируем привязку 
            }
        }
        #endregion
    }
}
