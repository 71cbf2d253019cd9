/*
 * Keeps one LlsSensorViewModel for each sensor slot for its whole lifetime, and exposes only the
 * enabled ones in LlsSensorsViewModelColl. LlsControl binds to that collection and calls
 * ApplyViewModel on each model change to refill it.
 */
using System.Collections.ObjectModel;

namespace SharpLib
{
    public class LlsInterfaceViewModel : ModuleNotifyBase
    {
        #region Члены

        private MirevelDeviceModel _model;

        /// <summary>
        /// Every slot is created once in the constructor. Rebuilding the list reuses these same
        /// objects instead of creating new ones.
        /// </summary>
        private ObservableCollection<LlsSensorViewModel> _llsSensorsViewModelAll;
        private ObservableCollection<LlsSensorViewModel> _llsSensorsViewModelColl;

        #endregion

        #region Свойства

        public ObservableCollection<LlsSensorViewModel> LlsSensorsViewModelColl
        {
            get { return _llsSensorsViewModelColl; }
        }

        #endregion

        #region Конструкторы

        public LlsInterfaceViewModel()
        {
            _llsSensorsViewModelColl = new ObservableCollection<LlsSensorViewModel>();
            _llsSensorsViewModelAll = new ObservableCollection<LlsSensorViewModel>();
            for (int i = 0; i < DeviceBlockSibLls.SENSORS_COUNT; i++)
            {
                _llsSensorsViewModelAll.Add(new LlsSensorViewModel(i));
            }
        }

        #endregion

        #region Методы

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // Clearing comes first, so a null model leaves an empty list. A slot is listed only
            // when its LlsEnable is exactly 1, and it is refreshed against the model before it is
            // added.
            _llsSensorsViewModelColl.Clear();
            _model = model;
            if (model != null)
            {
                for (int i = 0; i < DeviceBlockSibLls.SENSORS_COUNT; i++)
                {
                    if (_model.Config.BlockSibLls.LlsSensors[i].LlsEnable == 1)
                    {
                        _llsSensorsViewModelAll[i].ApplyViewModel(_model);
                        _llsSensorsViewModelColl.Add(_llsSensorsViewModelAll[i]);
                    }
                }
            }
        }
        #endregion
    }
}
