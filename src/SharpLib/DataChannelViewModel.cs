/*
 * Edits the two incoming data-call phone numbers of a model's data block through a list of
 * ConfgListItem rows. The constructor builds a TextBox for each number, bound to DataTelIncoming1
 * or DataTelIncoming2 on this object, and wraps it in a row. ApplyViewModel attaches a model and
 * refills the collection with those two rows, or leaves it empty for null. The properties read and
 * write Phones[0] and Phones[1] of the block's PointIncom and set IsDirty only when the text
 * changes.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Controls;

namespace SharpLib
{
    // Данные для редактирования элемента из DataChannel.control.xaml

    public class DataChannelViewModel : ModuleNotifyBase
    {
        // Модель, к которой относится интерфейс
        private MirevelDeviceModel _model;

        // Коллекция отображемых полей
        private ObservableCollection<ConfgListItem> _dataChannelViewModelColl;

        // Вспомогательные объекты
        ConfgListItem _listItem_textBoxData_TelIncoming1;
        /// <summary>
        /// Both rows are created once and added back on each ApplyViewModel, so their TextBoxes and
        /// bindings outlive model changes.
        /// </summary>
        ConfgListItem _listItem_textBoxData_TelIncoming2;

        #region Коллекции для ListView

        // Доступ к отображаемой коллекции
        public ObservableCollection<ConfgListItem> DataChannelViewModelColl
        {
            get
            {
                return _dataChannelViewModelColl;
            }
        }

        #endregion

        #region Данные для отображения в интерфейсе

        #region Данные - Прием входящих DATA звонков с номера тел. 1

        public string DataTelIncoming1
        {
            get
            {
                // Returns an empty string when there is no model or data block, so the TextBox
                // shows nothing.
                return (_model == null) || (_model.Config.BlockData == null) ? "" : _model.Config.BlockData.PointIncom.Phones[0];
            }

            set
            {
                // A null value or a missing block leaves the stored phone unchanged.
                if ((value == null) || (_model == null) || (_model.Config.BlockData == null))
                    return;
                // Writing only on a difference keeps an unchanged number from marking the block
                // for writing.
                if (_model.Config.BlockData.PointIncom.Phones[0] != value)
                {
                    _model.Config.BlockData.PointIncom.Phones[0] = value;
                    _model.Config.BlockData.IsDirty = true;
                }
            }
        }

        #endregion
        #region Данные - Прием входящих DATA звонков с номера тел. 2

        public string DataTelIncoming2
        {
            get
            {
                // Reads the second phone slot under the same null rules as the first.
                return (_model == null) || (_model.Config.BlockData == null) ? "" : _model.Config.BlockData.PointIncom.Phones[1];
            }

            set
            {
                if ((value == null) || (_model == null) || (_model.Config.BlockData == null))
                    return;
                // As with the first number, IsDirty is set only when the text differs.
                if (_model.Config.BlockData.PointIncom.Phones[1] != value)
                {
                    _model.Config.BlockData.PointIncom.Phones[1] = value;
                    _model.Config.BlockData.IsDirty = true;
                }
            }
        }

        #endregion
        #endregion

        #region Создание - разрушение

        // Создание модели, представляющей данные  для редактрования
        public DataChannelViewModel()
        {
            // Создаем объекты для коллекций в памяти (формально)
            _dataChannelViewModelColl = new ObservableCollection<ConfgListItem>();

            // Данные - Прием входящих DATA звонков с номера тел. 1
            TextBox text_box_TelData1 = new TextBox();
            // The Source is this view model, so the binding does not depend on the TextBox's
            // DataContext.
            text_box_TelData1.SetBinding(TextBox.TextProperty, new Binding("DataTelIncoming1") { Source = this });
            // Limits the phone field to 16 typed characters.
            text_box_TelData1.MaxLength = 16;
            _listItem_textBoxData_TelIncoming1 = new ConfgListItem("", "Прием входящих DATA звонков с номера тел. 1", text_box_TelData1, "");

            // Данные - Прием входящих DATA звонков с номера тел. 2
            TextBox text_box_TelData2 = new TextBox();
            text_box_TelData2.SetBinding(TextBox.TextProperty, new Binding("DataTelIncoming2") { Source = this });
            text_box_TelData2.MaxLength = 16;
            _listItem_textBoxData_TelIncoming2 = new ConfgListItem("", "Прием входящих DATA звонков с номера тел. 2", text_box_TelData2, "");
        }

        #endregion

        // Подготовка объекта для рендеринга в пользовательский интерфейс
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // Clearing first means a null model leaves no rows and a repeated call does not add
            // the rows twice.
            _dataChannelViewModelColl.Clear();
            _model = model;

            // Если поля существуют - то обновим наполнение, не забудем обновить модель для отображения
            if (model != null)
            {
                _dataChannelViewModelColl.Add(_listItem_textBoxData_TelIncoming1);
                // The notification makes the existing binding re-read the number from the new
                // model.
                OnPropertyChanged("DataTelIncoming1");
                _dataChannelViewModelColl.Add(_listItem_textBoxData_TelIncoming2);
                OnPropertyChanged("DataTelIncoming2");
            }
        }
    }
}
