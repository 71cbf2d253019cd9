/*
 * Journal view model exposing a bound list of the model's journal events and whether service logs
 * are available. ApplyViewModel replaces the list contents with the model's JournalEventsList each
 * time it runs. The list is therefore a snapshot: later changes to the model's events appear only
 * after another call.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace SharpLib
{
    public class JournalViewModel : ModuleNotifyBase
    {
        #region Private DATA
        private MirevelDeviceModel _model;
        private ObservableCollection<JournalLogEvent> _journalViewModelColl;
        #endregion Private DATA

        #region Public ACCESSOR
        public ObservableCollection<JournalLogEvent> JournalViewModelColl
        {
            get { return _journalViewModelColl; }
        }

        /// <summary>
        /// Visible only when an attached model has a BlockLog config block.
        /// </summary>
        public Visibility ServiceLogsVisibility
        {
            get
            {
                MirevelDeviceModel model = _model;
                if (model == null)
                {
                    return Visibility.Collapsed;
                }
                if (model.Config.BlockLog == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        #endregion Public ACCESSOR
        #region Construction and Destruction

        public JournalViewModel()
        {
            _journalViewModelColl = new ObservableCollection<JournalLogEvent>();
        }

        #endregion Construction and Destruction
        #region Public FUNCTION

        /// <summary>Применение настроек после таготания от модели</summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // The list is cleared even for a null model, but ServiceLogsVisibility is notified
            // only when a model is present.
            _journalViewModelColl.Clear();
            _model = model;
            if (model != null)
            {
                foreach(JournalLogEvent item in model.JournalEventsList)
                {
                    _journalViewModelColl.Add(item);
                }

                OnPropertyChanged("ServiceLogsVisibility");
            }
        }
        #endregion Public FUNCTION
    }
}
