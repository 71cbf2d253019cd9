/*
 * Edits one calibration table of a device model, picked by type in a combo box, as a list of
 * points and a chart. Each change goes through Refresh: a new Model, a new table type, or a point
 * added, removed or read from the device. Refresh looks up the table and the data block that owns
 * it, rebinds a cached set of PointViewModel2 rows and redraws the chart. Rows write typed values
 * straight into the shared table, mark the block dirty and queue a chart redraw. The selected row
 * index lives in a field and is kept in step with the list's default collection view, whose change
 * handler is detached while the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows.Input;

using SharpLib;
using SharpLib.Charting;

namespace DriveConfigurator
{
    /// <summary>
    /// Модуль устройства синусно/косинусного интерфейса 2
    /// </summary>
    public partial class SibCalib2Control : UserControl
    {
        #region Дополнительные свойства для упрощения обращения к ним
        /// <summary>
        /// Registered with a change callback, so assigning a different model resets the selection
        /// and rebuilds the list; WPF runs the callback only when the effective value changes.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(SharpLib.MirevelDeviceModel), typeof(SibCalib2Control), new PropertyMetadata(OnModelPropertyChanged));
        public SharpLib.MirevelDeviceModel Model
        {
            get { return (SharpLib.MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        #endregion

        /// <summary>
        /// Cache of row view models indexed by point position and sized to the table maximum;
        /// entries are created lazily in Refresh and reused across refreshes, so the row object for
        /// a given index keeps its identity.
        /// </summary>
        private PointViewModel2[] _pointViewModelAll;                       // Все модели
        /// <summary>
        /// Holds the rows currently shown, which are the first TotalPoints entries of the cache; it
        /// becomes the point list's DataContext and is the source of the default collection view
        /// used for selection.
        /// </summary>
        private ObservableCollection<PointViewModel2> _pointViewModelColl;  // Активные модели колекции
        /// <summary>
        /// Display texts of every calibration type except Unknow, in enum order, filled once in the
        /// constructor.
        /// </summary>
        public List<string> InputItems { get; set; }                        // Коллекция всех возможных значений

        public string InputItemSelected
        {
            get
            {
                SharpLib.MirevelDeviceModel model = this.Model;
                if (model != null)
                {
                    // Reads the saved type from the model's tree structure, so the choice is
                    // stored with the model rather than with the control.
                    return SharpLib.Attributes.ToText(model.TreeStructure.SibCalib2TypSaved);
                }
                return String.Empty;
            }
            set
            {
                SharpLib.MirevelDeviceModel model = this.Model;
                if (model != null && value != null)
                {
                    // The text is mapped back by comparing it with the display text of each table
                    // type; text that matches none leaves Unknow, and then the setter does
                    // nothing.
                    SharpLib.Calib2Type type = SharpLib.Calib2Type.Unknow;
                    if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table1)) { type = SharpLib.Calib2Type.Table1; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table2)) { type = SharpLib.Calib2Type.Table2; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table3)) { type = SharpLib.Calib2Type.Table3; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table4)) { type = SharpLib.Calib2Type.Table4; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table5)) { type = SharpLib.Calib2Type.Table5; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table6)) { type = SharpLib.Calib2Type.Table6; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table7)) { type = SharpLib.Calib2Type.Table7; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table8)) { type = SharpLib.Calib2Type.Table8; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table9)) { type = SharpLib.Calib2Type.Table9; }
                    else if (value == SharpLib.Attributes.ToText(SharpLib.Calib2Type.Table10)) { type = SharpLib.Calib2Type.Table10; }

                    // Only a real change to a known type is stored, so picking the same entry
                    // again does not rebuild the list. The selected index is not reset here;
                    // Refresh clamps it to the new table, e.g. index 7 with a 3-point table
                    // becomes 2.
                    if (type != SharpLib.Calib2Type.Unknow && model.TreeStructure.SibCalib2TypSaved != type)
                    {
                        model.TreeStructure.SibCalib2TypSaved = type;
                        Refresh(model);
                    }
                }
            }
        }
        #region Обработчик события изменения модели 
        /// <summary>
        /// При изменении модели выполняем действия на текущим контролом
        /// </summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SharpLib.MirevelDeviceModel newValue = (SharpLib.MirevelDeviceModel)e.NewValue;
            SibCalib2Control ctrl = sender as SibCalib2Control;
            ctrl.SetModel(newValue);
        }
        /// <summary>
        /// Установить модель данных для редактирования объекта
        /// </summary>
        private void SetModel(SharpLib.MirevelDeviceModel model)
        {
            // A new model always starts on the first point; with an empty table the later clamp
            // also yields 0.
            _selectedPointIndex = 0;
            Refresh(model);
        }
        #endregion


        /// <summary>
        /// Row index shared by the add, delete and read buttons; kept in step with the list's
        /// current item by OnActivePointChanged and the focus handler, and clamped by Refresh.
        /// </summary>
        private int _selectedPointIndex;                // Индекс активной точки
        /// <summary>
        /// Set together with _blockCalib by Refresh through GetCurrentTable; while no table exists
        /// for the saved type, every button handler returns without doing anything.
        /// </summary>
        private SharpLib.TransformTable _tableCalib;    // Текущая таблица калибровки
        /// <summary>
        /// Owner of _tableCalib; setting its IsDirty flag is how each edit here reports that the
        /// table changed.
        /// </summary>
        private SharpLib.DeviceBlockBase _blockCalib;   // Текущий блок данных калибровки

        #region Конструктор класса
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public SibCalib2Control()
        {
            _pointViewModelColl = new ObservableCollection<PointViewModel2>();
            _pointViewModelAll = new PointViewModel2[SharpLib.TransformTable.POINTS_MAX];
            
            InputItems = new List<string>();
            // Iterates the enum in value order and leaves out Unknow, so it can never be picked in
            // the combo box.
            foreach (SharpLib.Calib2Type calibType in Enum.GetValues(typeof(SharpLib.Calib2Type)))
            {
                if (calibType != SharpLib.Calib2Type.Unknow)
                {
                    InputItems.Add(SharpLib.Attributes.ToText(calibType));
                }
            }
            _selectedPointIndex = 0;
            _tableCalib = null;
            _blockCalib = null;
            
            // Runs after InputItems is filled, so the list is complete before any XAML binding to
            // it is evaluated.
            InitializeComponent();
        }
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Фокус перешел на одно из текстовых полей
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Each text box's Tag carries its row index, so focusing a field also selects its
                // row; an index past the last row is clamped to the last one, or to 0 when the
                // list is empty.
                _selectedPointIndex = (int)(tb.Tag).ToUInt32Ex();
                System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
                if (view != null)
                {
                    if (_selectedPointIndex >= _pointViewModelColl.Count)
                    {
                        _selectedPointIndex = _pointViewModelColl.Count > 0 ? _pointViewModelColl.Count - 1 : 0;
                    }
                    // Moving the view's current item raises CurrentChanged, which, while attached,
                    // writes the same index back through OnActivePointChanged.
                    view.MoveCurrentToPosition(_selectedPointIndex);
                }
            }
        }
        /// <summary>
        /// В текстовом поле было изменено состояние
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                UInt32 index = (tb.Tag).ToUInt32Ex(); // Индекс выбранного пункта списка
            }
        }
        /// <summary>
        /// Событие активации в новой точки в списке
        /// </summary>
        private void OnActivePointChanged(object sender, EventArgs e)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
            // CurrentPosition is -1 when nothing is current, for example while the collection is
            // empty; in that case the previous index is kept.
            if (view != null && view.CurrentPosition >= 0)
            {
                _selectedPointIndex = view.CurrentPosition;
            }
        }
        /// <summary>
        /// Добавление точки
        /// </summary>
        private void PART_buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            SharpLib.MirevelDeviceModel model = this.Model;
            if (model == null) { return; }

            // With no table resolved for the saved type there is nothing to edit.
            if(_tableCalib == null || _blockCalib == null) { return; }

            UInt16 currentPointsCount = _tableCalib.TotalPoints;

            if (currentPointsCount < SharpLib.TransformTable.POINTS_MAX)
            {
                // Shifts the points after the selection one slot to the right, starting from the
                // end so nothing is overwritten before it is copied. This frees the slot just
                // after the selected point. Example: 4 points with 1 selected: Points[4] takes
                // Points[3], Points[3] takes Points[2], Points[2] is zeroed, TotalPoints becomes 5
                // and the new point at index 2 is selected.
                for(int i = currentPointsCount; i > _selectedPointIndex + 1; i--)
                {
                    float srcValue = _tableCalib.Points[i - 1].PointIn;
                    float destValue = _tableCalib.Points[i - 1].PointReal;

                    _tableCalib.Points[i].PointIn = srcValue;
                    _tableCalib.Points[i].PointReal = destValue;
                }

                _tableCalib.Points[_selectedPointIndex + 1].PointIn = 0f;
                _tableCalib.Points[_selectedPointIndex + 1].PointReal = 0f;

                _tableCalib.TotalPoints = (UInt16)(currentPointsCount + 1);

                // Marks the owning block as changed; Refresh then rebuilds the rows and the chart
                // from the table.
                _blockCalib.IsDirty = true;

                _selectedPointIndex++;
                Refresh(model);
            }
            else
            {
                // Reached when the table already holds POINTS_MAX points; nothing is changed.
                MessageBox.Show("Максимальное количество точек калибровки " + SharpLib.TransformTable.POINTS_MAX.ToString(), "Отмена операции", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Удаление точки
        /// </summary>
        private void PART_buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            SharpLib.MirevelDeviceModel model = this.Model;
            if (model == null) { return; }

            if (_tableCalib == null || _blockCalib == null) { return; }

            UInt16 currentPointsCount = _tableCalib.TotalPoints;

            if (currentPointsCount > 0)
            {
                // Closes the gap by moving every later point one slot left, then zeroes the slot
                // that is no longer used. Example: 4 points with 1 selected: Points[1] takes
                // Points[2], Points[2] takes Points[3], Points[3] is zeroed, TotalPoints becomes 3
                // and the selection moves back to 0.
                for (int i = _selectedPointIndex + 1; i < currentPointsCount; i++)
                {
                    float srcValue = _tableCalib.Points[i].PointIn;
                    float destValue = _tableCalib.Points[i].PointReal;

                    _tableCalib.Points[i - 1].PointIn = srcValue;
                    _tableCalib.Points[i - 1].PointReal = destValue;
                }

                _tableCalib.Points[currentPointsCount - 1].PointIn = 0f;
                _tableCalib.Points[currentPointsCount - 1].PointReal = 0f;

                _tableCalib.TotalPoints = (UInt16)(currentPointsCount - 1);

                if (_selectedPointIndex > 0) { _selectedPointIndex--; }
                _blockCalib.IsDirty = true;
                Refresh(model);
            }
            else
            {
                MessageBox.Show("Нет точек для удаления", "Отмена операции", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Чтение данных с устройства в текущую точку калибровки
        /// </summary>
        private void PART_buttonRead_Click(object sender, RoutedEventArgs e)
        {
            SharpLib.MirevelDeviceModel model = this.Model;
            if (model == null) { return; }

            if (_tableCalib == null || _blockCalib == null) { return; }

            if (model.Config.BlockSibTelem2Channels == null) { return; }

            int selectedIndex = 0; //  Индекс выбранного элемента из списка совпадений

            // Ищем группы-каналы, совпадающие с выбранной таблицей калибровки
            List<SharpLib.Telem2InputIndexer> searcch = new List<SharpLib.Telem2InputIndexer>();
            // Collects every telemetry channel whose transform-table index equals the numeric
            // value of the saved table type and whose group or channel index is non-zero; an entry
            // with both at zero is skipped. Each match also records its position i among the
            // channels.
            for (int i = 0; i < SharpLib.DeviceBlockSibTelem2Channels.CHANNELS_COUNT; i++)
            {
                SharpLib.MirevelTelemChannel telemChannelData = model.Config.BlockSibTelem2Channels.TelemChannels[i];
                if (telemChannelData.IndexTransformTable == (int)model.TreeStructure.SibCalib2TypSaved)
                {
                    if (telemChannelData.IndexGroup != 0 ||
                        telemChannelData.IndexChannel != 0)
                    {
                        searcch.Add(new SharpLib.Telem2InputIndexer(telemChannelData.IndexGroup, telemChannelData.IndexChannel, i));
                    }
                }
            }

            // Формируем список
            if(searcch.Count == 0)
            {
                SharpLib.WindowMessageBox.ShowInformation("Чтение невозможно, данная таблица не используется ни одним из каналов телеметрии. Проверьте настройки телеметрии");
                return;
            }
            else if(searcch.Count == 1)
            {
                // With a single match no choice is offered; the user is only told which source
                // will be read.
                SharpLib.WindowMessageBox.ShowInformation("Будет прочитан " + searcch[0].GetName());
                selectedIndex = 0;
            }
            else
            {
                // With several matches the user picks a name. The loop below turns the chosen text
                // back into a list index by counting entries until a name matches. Cancelling the
                // dialog aborts the read.
                SharpLib.WindowPromt winPromt = new SharpLib.WindowPromt("Выбор источника", true, false);

                for (int i = 0; i < searcch.Count; i++)
                {
                    winPromt.PART_comboBox.Items.Add(searcch[i].GetName());
                }

                winPromt.PART_comboBox.SelectedValue = searcch[0].GetName();
                bool? resultPromt = winPromt.ShowDialog();
                if (resultPromt == true)
                {
                    foreach(SharpLib.Telem2InputIndexer it in searcch)
                    {
                        if (winPromt.PART_comboBox.Text == it.GetName())
                        {
                            break;
                        }
                        selectedIndex++;
                    }
                }
                else
                {
                    return;
                }
            }

            // Пакуем команду на чтение
            SharpLib.WindowWriteReadBase win = new SharpLib.WindowWriteReadBase(SharpLib.DeviceBaseOperation.ReadSibAnalogIn2, model);
            win.SibAnalogInGroup = searcch[selectedIndex].GroupId;
            win.SibAnalogIn = searcch[selectedIndex].ChannelId;
            win.ShowDialog();
            if (win.AllComplete == true)
            {
                _tableCalib.Points[_selectedPointIndex].PointIn = win.SibAnalogInValue;
                _blockCalib.IsDirty = true;
                Refresh(model);
            }
        }
        #endregion

        /// <summary>
        /// Chart buffers sized to POINTS_MAX and reused on every redraw; GraphRedraw rewrites every
        /// slot each time.
        /// </summary>
        private SharpLib.Charting.LineDataSource _data_1_OnInput = new SharpLib.Charting.LineDataSource(SharpLib.TransformTable.POINTS_MAX);
        private SharpLib.Charting.LineDataSource _data_2_Real = new LineDataSource(SharpLib.TransformTable.POINTS_MAX);
        /// <summary>
        /// Получить ссылку на интересующую таблицу
        /// </summary> 
        private SharpLib.TransformTable GetCurrentTable(SharpLib.MirevelDeviceModel model, ref SharpLib.DeviceBlockBase blockCalib)
        {
            // Maps the saved table type to its configuration block and that block's transform
            // table: Table1 goes to BlockSibCalib2_0, and so on up to Table10 and
            // BlockSibCalib2_9. Returns null when the type is Unknow or the matching block is
            // absent. In that case blockCalib is left as it was, so callers must test the returned
            // table and not only the block.
            if (model == null) { return null; }
            SharpLib.Calib2Type Calib2Type = model.TreeStructure.SibCalib2TypSaved;
            if (Calib2Type == SharpLib.Calib2Type.Table1 && model.Config.BlockSibCalib2_0 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_0;
                return model.Config.BlockSibCalib2_0.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table2 && model.Config.BlockSibCalib2_1 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_1;
                return model.Config.BlockSibCalib2_1.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table3 && model.Config.BlockSibCalib2_2 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_2;
                return model.Config.BlockSibCalib2_2.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table4 && model.Config.BlockSibCalib2_3 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_3;
                return model.Config.BlockSibCalib2_3.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table5 && model.Config.BlockSibCalib2_4 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_4;
                return model.Config.BlockSibCalib2_4.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table6 && model.Config.BlockSibCalib2_5 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_5;
                return model.Config.BlockSibCalib2_5.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table7 && model.Config.BlockSibCalib2_6 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_6;
                return model.Config.BlockSibCalib2_6.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table8 && model.Config.BlockSibCalib2_7 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_7;
                return model.Config.BlockSibCalib2_7.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table9 && model.Config.BlockSibCalib2_8 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_8;
                return model.Config.BlockSibCalib2_8.TransTable;
            }
            else if (Calib2Type == SharpLib.Calib2Type.Table10 && model.Config.BlockSibCalib2_9 != null)
            {
                blockCalib = model.Config.BlockSibCalib2_9;
                return model.Config.BlockSibCalib2_9.TransTable;
            }
            return null;
        }

        #region Внешние методы класса
        /// <summary>
        /// Принудительное обновление контрола
        /// </summary>
        private void Refresh(SharpLib.MirevelDeviceModel model)
        {
            // Отключаем коммуникацию с модулем 
            PART_comboBoxInput.DataContext = null;
            // Both DataContexts are cleared and the CurrentChanged handler is detached before the
            // collection is cleared. This way the rebuild neither shows a half-filled list nor
            // lets view position changes overwrite _selectedPointIndex.
            PART_listViewPoints.DataContext = null;

            ICollectionView view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
            if (view != null) { view.CurrentChanged -= OnActivePointChanged; }

            _pointViewModelColl.Clear();
                        
            // If no table resolves, the method stops here: the list stays empty and unbound, the
            // handler stays detached and the chart keeps its last drawing.
            _tableCalib = GetCurrentTable(model, ref _blockCalib); // Получаем ссылку на таблицу
            if(_tableCalib == null || _blockCalib == null) { return; }

            ushort pointsCount = _tableCalib.TotalPoints;
            for (int i = 0; i < pointsCount; i++)
            {
                // A row is created the first time its index is needed and then reused.
                // ApplyViewModel points it at the current model, table and block on every pass, so
                // a cached row never edits a table it was bound to earlier.
                if (_pointViewModelAll[i] == null)
                {
                    _pointViewModelAll[i] = new PointViewModel2(i, this);
                }

                _pointViewModelAll[i].ApplyViewModel(model, _tableCalib, _blockCalib);
                _pointViewModelColl.Add(_pointViewModelAll[i]);
            }

            // Включаем коммуникацию с модулем 
            PART_comboBoxInput.DataContext = this;
            PART_listViewPoints.DataContext = _pointViewModelColl;

            // The selection is clamped to the new row count before it is restored, e.g. index 5
            // with 3 rows becomes 2. The handler is attached only after that move, so restoring
            // the position does not go through it.
            view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
            if (view != null)
            {
                if (_selectedPointIndex >= _pointViewModelColl.Count)
                {
                    _selectedPointIndex = _pointViewModelColl.Count > 0 ? _pointViewModelColl.Count - 1 : 0;
                }
                view.MoveCurrentToPosition(_selectedPointIndex);
                view.CurrentChanged += OnActivePointChanged;
            }
            GraphRedraw();
        }
        /// <summary>
        /// Отрисовка графика
        /// </summary>
        public void GraphRedraw()
        {
            // Nothing is drawn until a table has been resolved.
            if(_tableCalib == null) { return; }

            ushort pointsCount = _tableCalib.TotalPoints;
            // Fills every slot up to POINTS_MAX. Points are plotted against their 1-based number,
            // and slots beyond TotalPoints repeat the last real point so the padding adds no
            // visible segment. Example: with 3 points X reads 1, 2, 3, 3, 3… and Y repeats
            // Points[2] after the third slot; with 0 points every slot is zero.
            for (int i = 0; i < SharpLib.TransformTable.POINTS_MAX; i++)
            {
                if (i < pointsCount)
                {
                    _data_1_OnInput.X[i] = i + 1;
                    _data_1_OnInput.Y[i] = _tableCalib.Points[i].PointIn;
                    _data_2_Real.X[i] = i + 1;
                    _data_2_Real.Y[i] = _tableCalib.Points[i].PointReal;
                }
                else
                {
                    if (pointsCount > 0)
                    {
                        _data_1_OnInput.X[i] = _data_1_OnInput.X[pointsCount - 1];
                        _data_1_OnInput.Y[i] = _data_1_OnInput.Y[pointsCount - 1];
                        _data_2_Real.X[i] = _data_1_OnInput.X[pointsCount - 1];
                        _data_2_Real.Y[i] = _data_2_Real.Y[pointsCount - 1];
                    }
                    else
                    {
                        _data_1_OnInput.X[i] = 0;
                        _data_1_OnInput.Y[i] = 0;
                        _data_2_Real.X[i] = 0;
                        _data_2_Real.Y[i] = 0;
                    }
                }
            }

            // The chart is cleared and both series are rebuilt on each call, input values in red
            // and real values in blue, then the view is fitted to the data.
            chart1.Clear();
            LineSeries series_1_OnInput = new LineSeries();
            series_1_OnInput.LineBrush = new SolidColorBrush(Color.FromRgb(200, 17, 46));
            series_1_OnInput.LineThickness = 2;
            series_1_OnInput.DataSource = _data_1_OnInput.Source;
            series_1_OnInput.Title = "на входе";
            LineSeries series_2_RealVal = new LineSeries();
            series_2_RealVal.LineBrush = new SolidColorBrush(Color.FromRgb(51, 51, 183));
            series_2_RealVal.LineThickness = 2;
            series_2_RealVal.DataSource = _data_2_Real.Source;
            series_2_RealVal.Title = "реальное";
            chart1.AddSeries(series_1_OnInput);
            chart1.AddSeries(series_2_RealVal);
            chart1.FitToView();
        }
        #endregion
    }
    #region Класс MODEL
    /// <summary>
    /// Класс значения точки калибровки
    /// </summary>
    public class PointViewModel2 : SharpLib.ModuleNotifyBase
    {
        /// <summary>
        /// Bound row for one table point; it keeps no values of its own and reads and writes the
        /// shared table directly at _index.
        /// </summary>
        private SharpLib.MirevelDeviceModel _model;
        private SharpLib.TransformTable _tableCalib;
        private SharpLib.DeviceBlockBase _blockCalib;
        private int _index;
        /// <summary>
        /// Host whose chart is redrawn after an edit.
        /// </summary>
        private SibCalib2Control _hostControl;
    
        public int Index
        {
            get { return _index; }
        }
        /// <summary>
        /// 1-based point number for display.
        /// </summary>
        public int Number
        {
            get { return _index + 1; }
        }

        /// <summary>
        /// Входное напряжение
        /// </summary>
        public string InputVoltage
        {
            get
            {
                if (_model != null)
                {
                    // Formats with two decimals and then swaps a dot for a comma, so the separator
                    // is a comma whether the current culture writes a dot or a comma, e.g. 1.5
                    // shows as 1,50. Reads empty until ApplyViewModel has run.
                    return _tableCalib.Points[_index].PointIn.ToString("F2").Replace(".", ",");
                }
                return String.Empty;
            }
            set
            {
                // A null value from the binding is ignored.
                if (value == null)
                {
                    return;
                }
                if (_model != null)
                {
                    // Parsed with the library's ToFloatEx. The table is touched only when the
                    // value differs, so pushing back the same text does not mark the block dirty.
                    float newValue = value.ToFloatEx(); // Текущее доступное значение

                    if (_tableCalib.Points[_index].PointIn != newValue)
                    {
                        _tableCalib.Points[_index].PointIn = newValue;
                        _blockCalib.IsDirty = true;
                        // The redraw is queued at ContextIdle rather than run inside the setter,
                        // so it happens after the binding update that called this setter has
                        // finished.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _hostControl.GraphRedraw();
                        }), DispatcherPriority.ContextIdle, null);
                    }
                }
            }
        }

        /// <summary>
        /// Реальное напряжение
        /// </summary>
        public string RealVoltage
        {
            get
            {
                if (_model != null)
                {
                    // Same formatting as InputVoltage but with six decimals.
                    return _tableCalib.Points[_index].PointReal.ToString("F6").Replace(".", ",");
                }
                return String.Empty;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (_model != null)
                {
                    float newValue = value.ToFloatEx(); // Текущее доступное значение
                    // Same change check, dirty flag and queued redraw as InputVoltage, applied to
                    // PointReal.
                    if (_tableCalib.Points[_index].PointReal != newValue)
                    {
                        _tableCalib.Points[_index].PointReal = newValue;
                        _blockCalib.IsDirty = true;
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _hostControl.GraphRedraw();
                        }), DispatcherPriority.ContextIdle, null);
                    }
                }
            }
        }
        #region Конструктор, Ancestors
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public PointViewModel2(int index, SibCalib2Control hostControl)
        {
            // Starts unbound: until ApplyViewModel runs, both voltage properties read empty and
            // ignore writes.
            _index = index;
            _model = null;
            _tableCalib = null;
            _blockCalib = null;
            _hostControl = hostControl;
        }
        /// <summary>
        /// Применить данные модели для редактирования объекта
        /// </summary>
        public void ApplyViewModel(SharpLib.MirevelDeviceModel model, SharpLib.TransformTable tableCalib, SharpLib.DeviceBlockBase blockCalib)
        {
            // Called by Refresh on every rebuild to point this cached row at the current table;
            // the index itself never changes.
            _model = model;
            _tableCalib = tableCalib;
            _blockCalib = blockCalib;
        }
        #endregion
    }
    #endregion
}
