/*
 * Shows the two power-source rows together with a telemetry filter panel for the slot of the
 * selected row. Assigning Model, by any route, reaches SetModel through OnModelPropertyChanged.
 * SetModel clears the filter panel, passes the model to both rows and rebinds DataContext.
 * Selecting a row in the list looks up which slot that row's source/channel pair holds and points
 * the filter panel at that slot. Checking a row's check box makes that row the collection's
 * current item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;

namespace SharpLib
{
	//
	// Панель с настаиваемым окном телеметрии
	//
	public partial class PowerTelemControl : UserControl
	{

		public MirevelDeviceModel Model
		{
			get { return (MirevelDeviceModel)GetValue(ModelProperty); }
			set
			{
				SetValue(ModelProperty, value);
			}
		}

		/// <summary>
		/// Set only by SetModel; the selection handler reads the Model property instead.
		/// </summary>
		private MirevelDeviceModel _model = null;
		private ObservableCollection<PowerSourcesViewModel> _powerSourcesViewModelColl = null;
		public ObservableCollection<PowerSourcesViewModel> PowerSourcesViewModelColl
		{
			get { return _powerSourcesViewModelColl; }
		}


		//
		// Тело
		//
		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model",
			typeof(MirevelDeviceModel), typeof(PowerTelemControl),
			new PropertyMetadata(OnModelPropertyChanged));

		private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// NewValue is null when Model is cleared; SetModel handles that case.
			MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
			(sender as PowerTelemControl).SetModel(model);
		}


		public PowerTelemControl()
		{
			// The same two rows, at positions 0 and 1, stay for the control's lifetime, and
			// SetModel addresses them by those positions.
			_powerSourcesViewModelColl = new ObservableCollection<PowerSourcesViewModel>();
			_powerSourcesViewModelColl.Add(new PowerSourcesViewModel(0));
			_powerSourcesViewModelColl.Add(new PowerSourcesViewModel(1));

			this.InitializeComponent();
		}


		private void SetModel(MirevelDeviceModel model)
		{
			// With a null model, DataContext stays null, so the control remains unbound.
			this.DataContext = null;
			_model = model;

			// The filter panel is cleared on every model change, so it never shows a slot from a
			// previous model.
			PART_telemFilterControl.TelemChannel = -1;
			PART_telemFilterControl.Model = null;
			if (model != null)
			{
				_powerSourcesViewModelColl[0].ApplyViewModel(_model);
				_powerSourcesViewModelColl[1].ApplyViewModel(_model);
				this.DataContext = this;
			}
		}


		private void PART_listViewUserSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MirevelDeviceModel model = this.Model;
			if (model == null || model.Config.BlockSibTelem2Channels == null)
			{
				return;
			}


			List<PowerSourcesViewModel> mlist = new List<PowerSourcesViewModel>();
			foreach (PowerSourcesViewModel item in PART_listViewPowerSources.SelectedItems)
			{
				mlist.Add(item);
			}

			// Only the first selected row is used; any other selected rows are ignored.
			if (mlist.Count > 0)
			{
				int iSelected;
				// Uses the same mapping as the row view model: index 0 stands for
				// sib_Power24/Power4 and anything else for User1/Power5.
				if (mlist[0].Index == 0)
				{
					iSelected = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet
						(
						(byte)TelemetryChannelSource.sib_Power24,
						(byte)TelemetryChannelIndex.Power4
						);
				}
				else
				{
					iSelected = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet
						(
						(byte)TelemetryChannelSource.User1,
						(byte)TelemetryChannelIndex.Power5
						);
				}

				// The panel is reset first and stays empty when the pair holds no slot, that is,
				// when iSelected is negative.
				PART_telemFilterControl.TelemChannel = -1;
				PART_telemFilterControl.Model = null;
				if (iSelected >= 0)
				{
					PART_telemFilterControl.TelemChannel = iSelected;
					PART_telemFilterControl.Model = model;
				}
			}
		}
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			if (checkBox != null)
			{
				// The check box's Tag carries the position of its row.
				int idx = (int)checkBox.Tag.ToUInt32Ex();

				ICollectionView cV = CollectionViewSource.GetDefaultView(_powerSourcesViewModelColl);
				if (cV != null)
				{
					// Clearing the position first makes the move to idx a real change, even when
					// that row was already current.
					cV.MoveCurrentToPosition(-1);
					// Out-of-range positions are clamped: Tag 5 with two rows gives idx 1, and an
					// empty collection gives 0.
					if (idx >= _powerSourcesViewModelColl.Count)
					{
						idx = _powerSourcesViewModelColl.Count > 0 ? _powerSourcesViewModelColl.Count - 1 : 0;
					}
					cV.MoveCurrentToPosition(idx);
				}


			}
		}
	}
}
