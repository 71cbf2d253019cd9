/*
 * A WPF control that edits a calibration table of input/real value pairs for the analog input
 * chosen in the combo box, and shows the pairs as a list and as a two-line chart. The pairs live
 * in four CommonBlockCalib blocks of 17 slots each, picked from the model's config by
 * SibAnalogInTypSaved. A flat point index i maps to block i / 17 and slot i - 17 * (i / 17), so
 * point 18 is block 1, slot 1. Refresh rebuilds all view state from the model, and every editing
 * action ends by calling it. Add and delete shift pairs in place, keep PointsCount equal in all
 * four blocks, and mark blocks dirty. PointViewModel reads and writes the pairs directly through
 * the same block array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;

using SharpLib;
using SharpLib.Charting;

namespace DriveConfigurator
{
	//=============================================================================
	public partial class SibCalibControl : UserControl
	{
		/// <summary>
		/// Cache of view models indexed by point number and reused across Refresh calls; only the
		/// first PointsCount entries are put into the bound collection.
		/// </summary>
		private PointViewModel[]			_pointViewModelAll;
		private ObservableCollection<PointViewModel>	_pointViewModelColl;
		/// <summary>
		/// Flat index of the current point across all four blocks; add inserts after it, delete
		/// removes it, and a read writes into it.
		/// </summary>
		private int							_selectedPointIndex;

		/// <summary>
		/// Refresh fills these two arrays for the selected input and clears them first.
		/// PointViewModel holds this same array object, so it always sees the blocks that are
		/// currently loaded.
		/// </summary>
		private CommonBlockCalib[]			_cbCalib;
		private DeviceBlockBase[]			_dbbCalib;
		/// <summary>
		/// Set to 64 by Refresh, or to 17 when the firmware does not support the second block of
		/// input 0.
		/// </summary>
		private int 						_maxCalibPoints;

		//------------------------------------------------------
		private LineDataSource				_data_1_OnInput;
		/// <summary>
		/// Chart buffers of 64 entries, refilled by GraphRedraw from the current blocks.
		/// </summary>
		private LineDataSource				_data_2_Real;

		//------------------------------------------------------
		public static DependencyProperty	ModelProperty;
		/// <summary>
		/// Setting Model resets the selection to the first point and rebuilds the control through
		/// OnModelPropertyChanged.
		/// </summary>
		public MirevelDeviceModel				Model
		{
			get { return (MirevelDeviceModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		/// <summary>
		/// Texts offered in the input combo box, one per selectable input type.
		/// </summary>
		public List<string>					InputItems { get; set; }
		public string						InputItemSelected
		{
			// Shows the saved input type as text, or an empty string while no model is set.
			get {
				MirevelDeviceModel	model = Model;
				if (model == null) {
					return "";
				}
				return Attributes.ToText(model.TreeStructure.SibAnalogInTypSaved);
			}
			set {
				MirevelDeviceModel	model = Model;
				if (model == null || value == null) {
					return;
				}
				// External serves as a "no match" marker, so text that matches no list entry
				// leaves the model unchanged.
				SibAnalogInTyp		inTyp = SibAnalogInTyp.External;
				if (value == Attributes.ToText(SibAnalogInTyp.Internal)) {
					inTyp = SibAnalogInTyp.Internal;
				} else if (value == Attributes.ToText(SibAnalogInTyp.ExternalA)) {
					inTyp = SibAnalogInTyp.ExternalA;
				} else if (value == Attributes.ToText(SibAnalogInTyp.ExternalB)) {
					inTyp = SibAnalogInTyp.ExternalB;
				} else if (value == Attributes.ToText(SibAnalogInTyp.ExternalC)) {
					inTyp = SibAnalogInTyp.ExternalC;
				} else if (value == Attributes.ToText(SibAnalogInTyp.ExternalD)) {
					inTyp = SibAnalogInTyp.ExternalD;
				}
				// The model is written and the control rebuilt only when a different listed type
				// is chosen; picking the current type again does nothing.
				if (inTyp != SibAnalogInTyp.External && model.TreeStructure.SibAnalogInTypSaved != inTyp) {
					model.TreeStructure.SibAnalogInTypSaved = inTyp;
					Refresh(model);
				}
			}
		}

		//-----------------------------------------------------------
		static SibCalibControl()
		{
			// Registers Model with a change callback so that every assignment, including null,
			// reaches SetModel.
			ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(SibCalibControl),
				new PropertyMetadata(OnModelPropertyChanged));
		}
		//-----------------------------------------------------------
		public SibCalibControl()
		{
			_pointViewModelColl = new ObservableCollection<PointViewModel>();
			// The sizes follow the table layout: up to 64 points held in four blocks of 17 slots.
			_pointViewModelAll	= new PointViewModel[64];
			_cbCalib			= new CommonBlockCalib[4];
			_dbbCalib			= new DeviceBlockBase[4];
			_maxCalibPoints     = 64;
			_data_1_OnInput		= new LineDataSource(64);
			_data_2_Real		= new LineDataSource(64);

			InputItems = new List<string>
			{
				Attributes.ToText(SibAnalogInTyp.Internal),
				Attributes.ToText(SibAnalogInTyp.ExternalA),
				Attributes.ToText(SibAnalogInTyp.ExternalB),
				Attributes.ToText(SibAnalogInTyp.ExternalC),
				Attributes.ToText(SibAnalogInTyp.ExternalD),
			};
			this._selectedPointIndex = 0;

			InitializeComponent();
		}

		//-----------------------------------------------------------
		private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// NewValue is null when Model is cleared; Refresh then empties the control.
			MirevelDeviceModel	model = (MirevelDeviceModel)e.NewValue;
			((SibCalibControl)sender).SetModel(model);
		}
		//-----------------------------------------------------------
		void SetModel(MirevelDeviceModel model)
		{
			// A newly set model always starts with the first point selected.
			this._selectedPointIndex = 0;
			this.Refresh(model);
		}

		//-----------------------------------------------------------
		void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			TextBox		tb = sender as TextBox;
			if (tb != null) {
				// Each text box's Tag carries its point index. The index is clamped to the last
				// point before the view's current item is moved to it.
				this._selectedPointIndex = (int)tb.Tag.ToUInt32Ex();
				ICollectionView		view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
				if (view != null) {
					if (this._selectedPointIndex >= this._pointViewModelColl.Count) {
						this._selectedPointIndex = this._pointViewModelColl.Count > 0 ? this._pointViewModelColl.Count - 1 : 0;
					}
					view.MoveCurrentToPosition(this._selectedPointIndex);
				}
			}
		}
		//-----------------------------------------------------------
		void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox		tb = sender as TextBox;
			if (tb != null) {
				tb.Tag.ToUInt32Ex();
			}
		}

		//-----------------------------------------------------------
		void OnActivePointChanged(object sender, EventArgs e)
		{
			ICollectionView		view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
			if (view != null) {
				// CurrentPosition is -1 when no item is current; in that case the previous
				// selection is kept.
				if (view.CurrentPosition >= 0) {
					this._selectedPointIndex = view.CurrentPosition;
				}
			}
		}

		//-----------------------------------------------------------
		private void PART_buttonAdd_Click(object sender, RoutedEventArgs e)
		{
			MirevelDeviceModel	model = Model;
			if (model == null) {
				return;
			}
			// Block 0's count stands for the whole table, because all four blocks are kept equal.
			ushort nPoints = _cbCalib[0].PointsCount;

			if (nPoints < _maxCalibPoints) {
				int		blockIdx;
				int		index;
				// сначала сдвинем все точки ВВЕРХ (сбоку будет одинаковая копия точки)
				for (int i = nPoints; i > this._selectedPointIndex + 1; i--) {
					// The source slot may be in a different block from the target; for i = 17,
					// slot 16 of block 0 moves to slot 0 of block 1.
					blockIdx = (i - 1) / 17;
					index = (i - 1) - (blockIdx * 17);
					float		tmpIn  = _cbCalib[blockIdx].Pair[index].PointIn;
					float		tmpOut = _cbCalib[blockIdx].Pair[index].PointReal;
					blockIdx = i / 17;
					index = i - (blockIdx * 17);
					_cbCalib[blockIdx].Pair[index].PointIn	 = tmpIn;
					_cbCalib[blockIdx].Pair[index].PointReal = tmpOut;
				}
				// теперь очищаем следующую точку после выбраной, на ее место вставится новая точка
				blockIdx = (this._selectedPointIndex + 1) / 17;
				index = (this._selectedPointIndex + 1) - (blockIdx * 17);
				_cbCalib[blockIdx].Pair[index].PointIn  = 0;
				_cbCalib[blockIdx].Pair[index].PointReal = 0;

				// The new count is written to all four blocks so they stay equal.
				_cbCalib[0].PointsCount = (ushort)(nPoints + 1);
				_cbCalib[1].PointsCount = _cbCalib[0].PointsCount;
				_cbCalib[2].PointsCount = _cbCalib[0].PointsCount;
				_cbCalib[3].PointsCount = _cbCalib[0].PointsCount;

				// All four blocks are marked dirty because the count changed in each of them.
				_dbbCalib[0].IsDirty = true;
				_dbbCalib[1].IsDirty = true;
				_dbbCalib[2].IsDirty = true;
				_dbbCalib[3].IsDirty = true;

				// Moves the selection onto the inserted point before the rebuild.
				this._selectedPointIndex += 1;
				this.Refresh(model);
			} else {
				// Shown when the table is already at the current limit of 64 or 17 points.
				MessageBox.Show("Максимальное количество точек калибровки " + _maxCalibPoints.ToString(), "Отмена операции", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
		//-----------------------------------------------------------
		private void PART_buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			MirevelDeviceModel	model = Model;
			if (model == null) {
				return;
			}
			ushort nPoints = _cbCalib[0].PointsCount;

			if (nPoints > 0) {
				this.OnDeleteSelectedPoint(model, nPoints);
				this.Refresh(model);
			} else {
				MessageBox.Show("Нет точек для удаления", "Отмена операции", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
		//-----------------------------------------------------------
		private void OnLimitPointsTo17()
		{
			// Removes points from the end until only 17 remain. Example: with 20 points, the
			// selection is set to 19 and three deletions leave 17 points, with the selection at
			// 16.
			ushort nPoints = _cbCalib[0].PointsCount;
			MirevelDeviceModel	model = Model;
			if (model == null) {
				return;
			}

			if (nPoints > 17) {
				this._selectedPointIndex = nPoints - 1;
				for (; nPoints > 17; nPoints--) {
					// Each call with the selection at the last point shifts nothing, clears the
					// last slot, and moves the selection down to the new last point, matching the
					// loop's own decrement.
					this.OnDeleteSelectedPoint(model, nPoints);
				}
			}
		}
		//-----------------------------------------------------------
		private void OnDeleteSelectedPoint(MirevelDeviceModel model, ushort nPoints)
		{
			int blockIdx, index;

			// Moves every point after the selection down one slot. Example: with 5 points and the
			// selection at 1, slots 2→1, 3→2 and 4→3 are copied, slot 4 is cleared, the count
			// becomes 4 and the selection becomes 0.
			for (int i = this._selectedPointIndex + 1; i < nPoints; i++ ) {
				blockIdx = i / 17;	index = i - (blockIdx * 17);
				float tmpIn  = _cbCalib[blockIdx].Pair[index].PointIn;
				float tmpOut = _cbCalib[blockIdx].Pair[index].PointReal;
				blockIdx = (i - 1) / 17;	index = (i - 1) - (blockIdx * 17);
				_cbCalib[blockIdx].Pair[index].PointIn	 = tmpIn;
				_cbCalib[blockIdx].Pair[index].PointReal = tmpOut;
			}
			blockIdx = (nPoints - 1) / 17;
			index = (nPoints - 1) - (blockIdx * 17);
			_cbCalib[blockIdx].Pair[index].PointIn  = 0;
			_cbCalib[blockIdx].Pair[index].PointReal = 0;

			_cbCalib[0].PointsCount = (ushort)(nPoints - 1);
			_cbCalib[1].PointsCount = _cbCalib[0].PointsCount;
			_cbCalib[2].PointsCount = _cbCalib[0].PointsCount;
			_cbCalib[3].PointsCount = _cbCalib[0].PointsCount;

			_dbbCalib[0].IsDirty = true;
			_dbbCalib[1].IsDirty = true;
			_dbbCalib[2].IsDirty = true;
			_dbbCalib[3].IsDirty = true;

			// The selection moves to the previous point, and stays at 0 when the first point is
			// removed.
			if (this._selectedPointIndex > 0) {
				this._selectedPointIndex--;
			}
		}
		//-----------------------------------------------------------
		private void PART_buttonRead_Click(object sender, RoutedEventArgs e)
		{
			MirevelDeviceModel	model = Model;
			if (model != null) {
				// Opens a modal dialog that reads the live value of the saved input from the
				// device.
				WindowWriteReadBase		window = new WindowWriteReadBase(DeviceBaseOperation.ReadSibAnalogIn, model);
				window.SibAnalogIn = 5 + (int)model.TreeStructure.SibAnalogInTypSaved;
				window.ShowDialog();

				// Only a completed read stores the two measured values into the selected point,
				// and only that point's block is marked dirty.
				if (window.AllComplete) {
					int blockIdx = this._selectedPointIndex / 17;
					int index = this._selectedPointIndex - (blockIdx * 17);
					this._cbCalib[blockIdx].Pair[index].PointIn		= window.SibAnalogInValue;
					this._cbCalib[blockIdx].Pair[index].PointReal	= window.SibAnalogInValueReal;

					_dbbCalib[blockIdx].IsDirty = true;
					this.Refresh(model);
				}
			}
		}

		#region == MY COMMON ====================
		//-----------------------------------------------------------
		private void Refresh(MirevelDeviceModel model)
		{
			// Bindings and the CurrentChanged handler are detached before the collection is
			// rebuilt. Otherwise rebuilding it could move the view's current item and overwrite
			// _selectedPointIndex through OnActivePointChanged.
			PART_comboBoxInput.DataContext = null;
			PART_listViewPoints.DataContext = null;
			ICollectionView		view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
			if (view != null) {
				view.CurrentChanged -= new EventHandler(this.OnActivePointChanged);
			}
			_pointViewModelColl.Clear();

			// With a null model, the arrays stay cleared and the control is left empty; the chart
			// is not redrawn.
			_cbCalib[0] = null;		_cbCalib[1] = null;		_cbCalib[2] = null;		_cbCalib[3] = null;
			_dbbCalib[0] = null;	_dbbCalib[1] = null;	_dbbCalib[2] = null;	_dbbCalib[3] = null;
			if (model == null) {
				return;
			}

			PART_comboBoxInput	.IsEnabled = true;

			// ограничения для некоторых функций DCU
			this._maxCalibPoints = 64;
			bool		bil17point = false;
			if (model.Config.BlockSibCalib_0_1.IsSupportedByFirmware == false)
			{
				this._maxCalibPoints = 17;
				bil17point = true;
			    if (model.Config.BlockSibCalib_1_0.IsSupportedByFirmware == false)
			    {
			        model.TreeStructure.SibAnalogInTypSaved = SibAnalogInTyp.Internal;
			        this.PART_comboBoxInput.IsEnabled = false;
			    }
			}

			// Each input type maps to its own set of four config blocks, BlockSibCalib_N_0 through
			// BlockSibCalib_N_3.
			switch (model.TreeStructure.SibAnalogInTypSaved)
			{
				case SibAnalogInTyp.Internal:
					_cbCalib[0]  = model.Config.BlockSibCalib_0_0.CommonBlock;
					_cbCalib[1]  = model.Config.BlockSibCalib_0_1.CommonBlock;
					_cbCalib[2]  = model.Config.BlockSibCalib_0_2.CommonBlock;
					_cbCalib[3]  = model.Config.BlockSibCalib_0_3.CommonBlock;
					_dbbCalib[0] = model.Config.BlockSibCalib_0_0;
					_dbbCalib[1] = model.Config.BlockSibCalib_0_1;
					_dbbCalib[2] = model.Config.BlockSibCalib_0_2;
					_dbbCalib[3] = model.Config.BlockSibCalib_0_3;
					break;
				case SibAnalogInTyp.ExternalA:
					_cbCalib[0]  = model.Config.BlockSibCalib_1_0.CommonBlock;
					_cbCalib[1]  = model.Config.BlockSibCalib_1_1.CommonBlock;
					_cbCalib[2]  = model.Config.BlockSibCalib_1_2.CommonBlock;
					_cbCalib[3]  = model.Config.BlockSibCalib_1_3.CommonBlock;
					_dbbCalib[0] = model.Config.BlockSibCalib_1_0;
					_dbbCalib[1] = model.Config.BlockSibCalib_1_1;
					_dbbCalib[2] = model.Config.BlockSibCalib_1_2;
					_dbbCalib[3] = model.Config.BlockSibCalib_1_3;
					break;
				case SibAnalogInTyp.ExternalB:
					_cbCalib[0]  = model.Config.BlockSibCalib_2_0.CommonBlock;
					_cbCalib[1]  = model.Config.BlockSibCalib_2_1.CommonBlock;
					_cbCalib[2]  = model.Config.BlockSibCalib_2_2.CommonBlock;
					_cbCalib[3]  = model.Config.BlockSibCalib_2_3.CommonBlock;
					_dbbCalib[0] = model.Config.BlockSibCalib_2_0;
					_dbbCalib[1] = model.Config.BlockSibCalib_2_1;
					_dbbCalib[2] = model.Config.BlockSibCalib_2_2;
					_dbbCalib[3] = model.Config.BlockSibCalib_2_3;
					break;
				case SibAnalogInTyp.ExternalC:
					_cbCalib[0]  = model.Config.BlockSibCalib_3_0.CommonBlock;
					_cbCalib[1]  = model.Config.BlockSibCalib_3_1.CommonBlock;
					_cbCalib[2]  = model.Config.BlockSibCalib_3_2.CommonBlock;
					_cbCalib[3]  = model.Config.BlockSibCalib_3_3.CommonBlock;
					_dbbCalib[0] = model.Config.BlockSibCalib_3_0;
					_dbbCalib[1] = model.Config.BlockSibCalib_3_1;
					_dbbCalib[2] = model.Config.BlockSibCalib_3_2;
					_dbbCalib[3] = model.Config.BlockSibCalib_3_3;
					break;
				case SibAnalogInTyp.ExternalD:
					_cbCalib[0]  = model.Config.BlockSibCalib_4_0.CommonBlock;
					_cbCalib[1]  = model.Config.BlockSibCalib_4_1.CommonBlock;
					_cbCalib[2]  = model.Config.BlockSibCalib_4_2.CommonBlock;
					_cbCalib[3]  = model.Config.BlockSibCalib_4_3.CommonBlock;
					_dbbCalib[0] = model.Config.BlockSibCalib_4_0;
					_dbbCalib[1] = model.Config.BlockSibCalib_4_1;
					_dbbCalib[2] = model.Config.BlockSibCalib_4_2;
					_dbbCalib[3] = model.Config.BlockSibCalib_4_3;
					break;
				default:
					// On an unknown type, the arrays and the list stay empty and the bindings stay
					// detached.
					Program.TraceMod(DebugLevel.Error, "App", "Ошибка выбора активной группы на вкладке калибровки!  ");
					return;
			}

			// ограничения для некоторых функций DCU
			if (bil17point) {
				// The trim runs after the blocks are chosen, because OnLimitPointsTo17 works on
				// _cbCalib.
				OnLimitPointsTo17();
			}

			ushort nPoints = _cbCalib[0].PointsCount;
			PART_buttonDelete.IsEnabled = nPoints > 0;
			PART_buttonRead  .IsEnabled = nPoints > 0;
			// Add is disabled at the limit; delete and read need at least one point.
			PART_buttonAdd   .IsEnabled = nPoints < this._maxCalibPoints;

			for (int i = 0; i < nPoints; i++) {
				if (_pointViewModelAll[i] == null) {
					_pointViewModelAll[i] = new PointViewModel(i, this);
				}
				// Reused view models are pointed at the current model and blocks before being
				// listed.
				_pointViewModelAll[i].ApplyViewModel(model, _cbCalib, _dbbCalib);
				_pointViewModelColl.Add(_pointViewModelAll[i]);
			}

			// Bindings are reattached only after the collection is complete, so the list and combo
			// box read fresh values.
			PART_comboBoxInput  .DataContext = this;
			PART_listViewPoints .DataContext = this._pointViewModelColl;

			view = CollectionViewSource.GetDefaultView(_pointViewModelColl);
			if (view != null) {
				// Clamps a stale selection; for example, 3 points with the selection at 5 gives 2,
				// and an empty list gives 0.
				if (_selectedPointIndex >= _pointViewModelColl.Count) {
					_selectedPointIndex = _pointViewModelColl.Count > 0 ? _pointViewModelColl.Count - 1 : 0;
				}
				view.MoveCurrentToPosition(_selectedPointIndex);
				// The handler is attached after the move, so the restored position is not echoed
				// back into _selectedPointIndex.
				view.CurrentChanged += new EventHandler(this.OnActivePointChanged);
			}

			GraphRedraw();
		}

		//-----------------------------------------------------------
		public void GraphRedraw()
		{
			// Without loaded blocks, the chart keeps its previous content.
			if (_cbCalib[0] == null) {
				return;
			}
			ushort		nPoints = _cbCalib[0].PointsCount;

			int blockIdx, index;
			// Fills all 64 chart slots. Slots beyond the count repeat the last point, so with 3
			// points, slots 3 to 63 get X = 3 and the Y values of point 2, and the lines end flat.
			// With no points, every slot is 0.
			for (int i = 0; i < 64; i++) {
				if (i < nPoints) {
					blockIdx = i / 17;
					index = i - (blockIdx * 17);
					// X is the one-based point number, matching the Number shown in the list.
					this._data_1_OnInput.X[i] = i + 1;
					this._data_1_OnInput.Y[i] = _cbCalib[blockIdx].Pair[index].PointIn;
					this._data_2_Real.X[i] = i + 1;
					this._data_2_Real.Y[i] = _cbCalib[blockIdx].Pair[index].PointReal;
				} else if (nPoints > 0) {
					this._data_1_OnInput.X[i] = _data_1_OnInput.X[nPoints - 1];
					this._data_1_OnInput.Y[i] = _data_1_OnInput.Y[nPoints - 1];
					this._data_2_Real.X[i] = _data_1_OnInput.X[nPoints - 1];
					this._data_2_Real.Y[i] = _data_2_Real.Y[nPoints - 1];
				} else {
					this._data_1_OnInput.X[i] = 0;
					this._data_1_OnInput.Y[i] = 0;
					this._data_2_Real.X[i] = 0;
					this._data_2_Real.Y[i] = 0;
				}
			}

			// Each call clears the chart and builds the two series anew from the buffers.
			this.chart1.Clear();
			LineSeries lineSeries1 = new LineSeries();
			lineSeries1.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 17, 46));
			lineSeries1.LineThickness = 2;
			lineSeries1.DataSource = this._data_1_OnInput.Source;
			lineSeries1.Title = "на входе";
			LineSeries lineSeries2 = new LineSeries();
			lineSeries2.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 183));
			lineSeries2.LineThickness = 2;
			lineSeries2.DataSource = this._data_2_Real.Source;
			lineSeries2.Title = "реальное";

			chart1.AddSeries(lineSeries1);
			chart1.AddSeries(lineSeries2);
			chart1.FitToView();
		}
		#endregion


	} //class "SibCalibControl"


	//=============================================================================
	public class PointViewModel : ModuleNotifyBase
	{
		private MirevelDeviceModel	_model;
		/// <summary>
		/// The same array object as the host control's _cbCalib, so values are read and written
		/// live in the model's blocks.
		/// </summary>
		private CommonBlockCalib[]	_cbCalib;
		private DeviceBlockBase[]	_dbbCalib;
		private int					_index;

		/// <summary>
		/// Used to redraw the host's chart after an edit.
		/// </summary>
		private SibCalibControl		_hostControl;

		//------------------------------------------------------
		public int		Index { get { return _index; } }
		/// <summary>
		/// One-based point number for display.
		/// </summary>
		public int		Number { get { return _index + 1; } }

		public string		InputVoltage
		{
			get {
				if (this._model != null) {
					int			blockIdx = this._index / 17, index = this._index - (blockIdx * 17);
					// Formatted with two decimals, with any period replaced by a comma; an empty
					// string is shown until ApplyViewModel has supplied a model.
					return this._cbCalib[blockIdx].Pair[index].PointIn.ToString("F2").Replace(".", ",");
				}
				return "";
			}
			set {
				if (value == null || this._model == null) {
					return;
				}
				int			blockIdx = this._index / 17, index = this._index - (blockIdx * 17);
				float		val = value.ToFloatEx();
				// Only a changed value is stored, and only the block holding this point is marked
				// dirty.
				if (this._cbCalib[blockIdx].Pair[index].PointIn != val) {
					this._cbCalib[blockIdx].Pair[index].PointIn = val;
					this._dbbCalib[blockIdx].IsDirty = true;
					// The redraw is queued at ContextIdle priority, so it runs after the binding
					// update and pending UI work rather than inside the setter.
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						this._hostControl.GraphRedraw();
					}), System.Windows.Threading.DispatcherPriority.ContextIdle);
				}
			}
		}
		public string		RealVoltage
		{
			get {
				if (this._model != null) {
					int			blockIdx = this._index / 17, index = this._index - (blockIdx * 17);
					// The real value is shown with six decimals, with the same comma replacement
					// as the input value.
					return this._cbCalib[blockIdx].Pair[index].PointReal.ToString("F6").Replace(".", ",");
				}
				return "";
			}
			set {
				if (value == null || this._model == null) {
					return;
				}
				int			blockIdx = this._index / 17, index = this._index - (blockIdx * 17);
				float		val = value.ToFloatEx();
				// Same rule as InputVoltage: store only on change, mark the point's block dirty,
				// and queue a redraw.
				if (this._cbCalib[blockIdx].Pair[index].PointReal != val) {
					this._cbCalib[blockIdx].Pair[index].PointReal = val;
					this._dbbCalib[blockIdx].IsDirty = true;
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						this._hostControl.GraphRedraw();
					}), System.Windows.Threading.DispatcherPriority.ContextIdle);
				}
			}
		}

		//-----------------------------------------------------------
		public PointViewModel(int index, SibCalibControl hostControl)
		{
			this._index			= index;
			// A new view model has no data until ApplyViewModel is called; its getters return
			// empty text and its setters do nothing.
			this._model = null;
			this._cbCalib = null;
			this._dbbCalib = null;
			this._hostControl = hostControl;
		}
		//-----------------------------------------------------------
		public void ApplyViewModel(MirevelDeviceModel model, CommonBlockCalib[] cbCalib, DeviceBlockBase[] dbbCalib)
		{
			// Only references are stored and no change notification is raised; the list shows new
			// values because Refresh rebinds the whole collection.
			this._model = model;
			this._cbCalib = cbCalib;
			this._dbbCalib = dbbCalib;
		}

	} //class "PointViewModel"

} //namespace "DriveConfigurator"
