/*
 * Supplies one row of a CAN logger diagnostic table. Row 0 shows the logger state, and the other
 * rows show entries of CanlogValues named from MirevelCanlogData. ApplyViewModel stores the device
 * model and raises a change for CanlogValue, so bound views read the value again. The name depends
 * only on the index.
 */
using Newtonsoft.Json.Bson;

namespace SharpLib
{
    /// <summary>
    /// Виртуальная модель канала "CANLog" диагностического объекта устройства
    /// </summary>
    public class CanlogDiagViewModel : ModuleNotifyBase
    {
        #region Private Fields
        /// <summary>
        /// 0 selects the state row; values from 1 up select CanlogValues[_index - 1].
        /// </summary>
        private int _index;
        private MirevelDeviceModel _model;
        #endregion

        #region Public Properties
        /// <summary>
        /// Наименование параметра
        /// </summary>
        public string CanlogName
        {
            get
            {
                // Row 0 is the logger state; rows from 1 up map to MirevelCanlogData and
                // CanlogValues shifted down by one, e.g. row 3 shows item 2.
                if (_index == 0)
                    return "Состояние устройства";
                return Attributes.ToText( (MirevelCanlogData) (_index - 1) );
            }
        }
        /// <summary>
        /// Значение параметра
        /// </summary>
        public string CanlogValue
        {
            get
            {
                // Reading _model once keeps every check below on the same reference, even if
                // ApplyViewModel replaces the field meanwhile.
                MirevelDeviceModel model = _model;
                if ((model == null) || (model.Diag.BlockDiagCanlog == null))
                    return "";
                if ( model.Diag.BlockDiagCanlog.IsReadAtLeastOnce )
                {
                    // CanlogState values 0 to 3 each have their own text, and any other value
                    // shows "Неизвестно".
                    if ( _index == 0 )
                    {
                        if ( model.Diag.BlockDiagCanlog.CanlogState == 0 )
                            return "Выкл.";
                        if (model.Diag.BlockDiagCanlog.CanlogState == 1)
                            return "Инициализация";
                        if (model.Diag.BlockDiagCanlog.CanlogState == 2)
                            return "Вкл.";
                        if (model.Diag.BlockDiagCanlog.CanlogState == 3)
                            return "Спящий режим";
                        return "Неизвестно";
                    }
                    // Value rows format the shifted element with one decimal, e.g. row 1 reads
                    // element 0 and 3 gives "3.0".
                    return string.Format("{0:0.0}",
                                         model.Diag.BlockDiagCanlog.CanlogValues[_index - 1]);
                }
                // Before the first read every row, the state row included, shows "---".
                return "---";
            }
        }
        #endregion

        #region Ctor
        public CanlogDiagViewModel(int idx)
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
            // A null model is stored too, so CanlogValue then returns an empty string, but no
            // change is raised for it.
            _model = model;
            if ( model != null )
                OnPropertyChanged("CanlogValue");
        }
    }
}
