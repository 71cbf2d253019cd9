/*
 * Supplies one row of a CAN diagnostic table. The index picks the row's name from MirevelCanData
 * and its value from the device's Can array. ApplyViewModel stores the device model and raises a
 * change for CanValue, so bound views read the value again; CanName depends only on the index.
 */
using Newtonsoft.Json.Bson;

namespace SharpLib
{
    /// <summary>
    /// Виртуальная модель канала "CAN" диагностического объекта устройства
    /// </summary>
    public class CanDiagViewModel : ModuleNotifyBase
    {
        #region Private Fields
        /// <summary>
        /// Used both as the MirevelCanData value for the name and as the position in
        /// BlockDiagCan.Can.
        /// </summary>
        private int _index;
        private MirevelDeviceModel _model;
        #endregion

        #region Public Properties
        /// <summary>
        /// Наименование параметра
        /// </summary>
        public string CanName => Attributes.ToText( (MirevelCanData) _index );
        /// <summary>
        /// Значение параметра
        /// </summary>
        public string CanValue
        {
            get
            {
                // With no model or no CAN block the value is empty. It is "---" until the block
                // has been read once, or when the item is not valid; otherwise it is one decimal,
                // e.g. 12.34 gives "12.3" in the current culture.
                MirevelDeviceModel model = _model;
                if ((model == null) || (model.Diag.BlockDiagCan == null))
                    return "";
                if (model.Diag.BlockDiagCan.IsReadAtLeastOnce)
                {
                    MirevelDiagCan item = model.Diag.BlockDiagCan.Can[_index];
                    if (item.ItemValid != 0)
                        return string.Format("{0:0.0}", item.ItemValue);
                }
                return "---";
            }
        }
        #endregion

        #region Ctor
        public CanDiagViewModel(int idx)
        {
            _index = idx;
        }
        #endregion

        /// <summary>
        /// Применить виртуальную модель
        /// </summary>
        /// <param name="model">Интерфейс устройства</param>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // A null model is stored as well, so CanValue then returns an empty string, but no
            // change is raised for it.
            _model = model;
            if (model != null)
                OnPropertyChanged("CanValue");
        }
    }
}
