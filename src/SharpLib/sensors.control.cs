/*
 * Sensors panel. Assigning Model gives the device model to the child sensor controls and shows or
 * hides their expanders, based on which config blocks exist and on the device type. Each child
 * reports a telemetry selection through a shared callback, which points the filter panel at the
 * chosen slot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SharpLib
{
	public partial class SensorsControl : UserControl
	{
		/// <summary>
		/// No change callback is registered, so the setter's extra work runs only when Model is
		/// assigned through the CLR property; assignments made through SetValue or a binding skip
		/// it.
		/// </summary>
		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model",
			typeof(MirevelDeviceModel), typeof(SensorsControl));

		public MirevelDeviceModel Model
		{
			get { return (MirevelDeviceModel)GetValue(ModelProperty); }
			set
			{
				SetValue(ModelProperty, value);

				MirevelDeviceModel model = value;
				// Every child and the filter panel are cleared first; with a null model they stay
				// cleared and expander visibility is left as it was.
				PART_sibLlsControl.Model = null;
				PART_sibDsControl.Model = null;
				PART_canControl.Model = null;
				PART_canlogControl.Model = null;
				PART_telemFilterControl.TelemChannel = -1;
				PART_telemFilterControl.Model = null;
				if (model != null)
				{
					if (model.Config.BlockSibLls != null)
					{
						PART_sibLlsControl.Model = model;
						PART_expanderLLS.Visibility = Visibility.Visible;
					}
					else
					{
						PART_expanderLLS.Visibility = Visibility.Collapsed;
					}


					if (model.Config.BlockDallas != null)
					{
						PART_sibDsControl.Model = model;
						PART_expanderTermo.Visibility = Visibility.Visible;
					}
					else
					{
						PART_expanderTermo.Visibility = Visibility.Collapsed;
					}


					// Mirag_DT_02 gets both the CAN and the CAN log panels; any other type gets
					// only the CAN log panel, with the CAN expander collapsed.
					if (model.Typ == MirevelDeviceTyp.Mirag_DT_02)
					{
						PART_canControl.Model = model;
						PART_canlogControl.Model = model;
						PART_expanderCan.Visibility = Visibility.Visible;
						PART_expanderCanlog.Visibility = Visibility.Visible;
					}
					else
					{
						PART_canlogControl.Model = model;
						PART_expanderCan.Visibility = Visibility.Collapsed;
						PART_expanderCanlog.Visibility = Visibility.Visible;
					}
				}
			}
		}

		public SensorsControl()
		{
			this.InitializeComponent();

			// All four children share one handler, so the child that last reported a selection
			// decides what the filter panel shows.
			PART_sibLlsControl.CallbackTelemetrySelectionChanged = new TelemetrySelectionChangedHandler(OnTelemetrySelectionChanged);
			PART_sibDsControl.CallbackTelemetrySelectionChanged = new TelemetrySelectionChangedHandler(OnTelemetrySelectionChanged);
			PART_canControl.CallbackTelemetrySelectionChanged = new TelemetrySelectionChangedHandler(OnTelemetrySelectionChanged);
			PART_canlogControl.CallbackTelemetrySelectionChanged = new TelemetrySelectionChangedHandler(OnTelemetrySelectionChanged);
		}
		public void OnTelemetrySelectionChanged(MirevelDeviceModel model, int iNow)
		{
			PART_telemFilterControl.TelemChannel = -1;
			PART_telemFilterControl.Model = null;
			// A negative iNow means no slot; the panel then stays cleared.
			if (iNow >= 0)
			{
				PART_telemFilterControl.TelemChannel = iNow;
				PART_telemFilterControl.Model = model;
			}
		}
	}
}
