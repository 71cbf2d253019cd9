/*
 * Exposes one phone slot of the device's voice settings as a list row, identified by a network
 * index and a phone index. The row reads and writes the phone number and auto-answer flag directly
 * in the model's BlockVoice configuration and marks the block dirty on writes. While no model or
 * block is present, it returns an empty string or false. ApplyViewModel attaches the model and
 * raises change notifications for the bound properties.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Модель отображения
    /// </summary>
    public class VoiceLinkViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Network index, where 0 is the main network and 1 the reserve; it selects the point in
        /// BlockVoice.Points.
        /// </summary>
        private int _index;
        /// <summary>
        /// Phone index within the network; it selects the entry in Phones.
        /// </summary>
        private int _index2;
        /// <summary>
        /// Device settings the row edits; null until ApplyViewModel receives a model.
        /// </summary>
        private MirevelDeviceModel _model;

        /// <summary>
        /// Ссылка на первый элемент.
        /// </summary>
        public int FirstIndex
        {
            get { return _index; }
        }
        /// <summary>
        /// Ссылка на общий элемент. Для организации списка:
        /// 
        /// 0 = 0, n
        ///     0, 1
        /// 1 = 1, n
        ///     1, 1
        /// {n = 0,1}
        ///     
        /// </summary>
        public int Index
        {
            // The row's position: network × phones per network + phone. Example: (1,1) gives 3.
            get { return _index * MirevelPhonePoint.PHONES_COUNT + _index2; }
        }


        public string Category { get; set; }
        
        public string Name
        {
            // Shows the one-based phone number within its network, so rows (0,1) and (1,1) both
            // read 'Телефон 2'.
            get { return "Телефон " + (_index2 + 1).ToString(); }
        }

        public string Val
        {
            // Returns the stored number only when a model and BlockVoice exist and both indexes
            // lie inside the points and phones arrays; otherwise it returns an empty string.
            get { return (_model != null && _model.Config.BlockVoice != null) ? (_index >= 0 && _index < DeviceBlockVoice.POINTS_COUNT && _index2 >= 0 && _index2 < MirevelPhonePoint.PHONES_COUNT) ? _model.Config.BlockVoice.Points[_index].Phones[_index2] : "" : ""; }
            set 
            { 
                // A null value is ignored, so the stored number is never set to null from here.
                if(_model != null && _model.Config.BlockVoice != null && value != null)
                {
                    if (_index >= 0 && _index < DeviceBlockVoice.POINTS_COUNT && _index2 >= 0 && _index2 < MirevelPhonePoint.PHONES_COUNT)
                    {
                        _model.Config.BlockVoice.Points[_index].Phones[_index2] = value;
                        // Marks the voice block as changed after a write.
                        _model.Config.BlockVoice.IsDirty = true;
                    }
                } 
            }
        }

        public bool FlagAutoAnswer
        {
            get 
            { 
                // Each of the four index pairs maps to its own byte field, where nonzero means on;
                // any other pair stays false.
                bool f = false;
                if(_model != null && _model.Config.BlockVoice != null)
                {
                    if (_index == 0 && _index2 == 0) f = _model.Config.BlockVoice.Autoanswer_1_1 != 0;
                    if (_index == 0 && _index2 == 1) f = _model.Config.BlockVoice.Autoanswer_1_2 != 0;
                    if (_index == 1 && _index2 == 0) f = _model.Config.BlockVoice.Autoanswer_2_1 != 0;
                    if (_index == 1 && _index2 == 1) f = _model.Config.BlockVoice.Autoanswer_2_2 != 0;
                }
                return f;
            }
            set 
            {
                if (_model != null && _model.Config.BlockVoice != null)
                {
                    if (_index == 0 && _index2 == 0) _model.Config.BlockVoice.Autoanswer_1_1 = value ? (byte)1 : (byte)0;
                    if (_index == 0 && _index2 == 1) _model.Config.BlockVoice.Autoanswer_1_2 = value ? (byte)1 : (byte)0;
                    if (_index == 1 && _index2 == 0) _model.Config.BlockVoice.Autoanswer_2_1 = value ? (byte)1 : (byte)0;
                    if (_index == 1 && _index2 == 1) _model.Config.BlockVoice.Autoanswer_2_2 = value ? (byte)1 : (byte)0;
                    // Set whenever a model and block exist, whichever field matched above.
                    _model.Config.BlockVoice.IsDirty = true;
                }
            }
        }

        public VoiceLinkViewModel(int idx, int idx2)
        {
            _index = idx;
            _index2 = idx2;

            // Default heading chosen by network index; VoiceLinkControl.SetModel replaces it with
            // device-specific labels.
            if (_index == 0) this.Category = "Основная сеть";
            else
                if (_index == 1) this.Category = "Резервная сеть";
                else this.Category = "Группа не установлена";
        }

        /// <summary>
        /// Применить модель настройки устройства для отображения
        /// </summary>
        /// <param name="model">Модель настройки устройства</param>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // Stored even when null, which detaches the row so that Val and FlagAutoAnswer fall
            // back to an empty string and false.
            _model = model;
            if (model != null)
            {
                // Notifications are raised only for a non-null model, so bindings reread the
                // values from it.
                OnPropertyChanged("Index");
                OnPropertyChanged("Name");
                OnPropertyChanged("Val");
                OnPropertyChanged("FlagAutoAnswer");
                OnPropertyChanged("Category");
            }
        }
    }
}
