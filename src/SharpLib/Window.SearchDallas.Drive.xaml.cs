/*
 * Searches the device for temperature sensor ROM IDs and lets the user pick one that is not yet
 * configured. Loading or the search button starts a ModuleThreadBase worker running ExecuteThread.
 * The worker connects, polls SearchTemperatureSensors, keeps the non-zero IDs in _foundDs and
 * rebuilds ItemsDs on the UI thread. Each row is matched against the configured ROM slots in
 * _currentDs, and UseSensorTitleConverter turns that slot index into the row's text, enabled
 * state, visibility, colour and font. Callers read SelectedRomId and AllComplete after the window
 * closes.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace SharpLib
{
	#region WindowSearchDallas

	/// <summary>
	/// Interaction logic for WindowSearchDallas.xaml.
	/// </summary>
	public partial class WindowSearchDallas : Window
	{
		#region Fields

		ObservableCollection<WindowSearchDallasItem> _itemsDs;

		/// <summary>
		/// Non-zero ROM IDs from the last accepted search, in the order the device returned them.
		/// </summary>
		List<DallasRomId> _foundDs;
		/// <summary>
		/// Configured ROM IDs, one per slot; the list index is the slot number shown to the user
		/// after adding 1.
		/// </summary>
		List<DallasRomId> _currentDs;

		ModuleThreadBase _thread;
		MirevelDeviceModel _model;
		MirevelDeviceConnect _device;

		/// <summary>
		/// True only after a table of the expected length arrived; a search start, Cancel, Escape
		/// or picking an already used sensor clears it.
		/// </summary>
		bool _allComplete = false;
		#endregion //Fields

		#region Public members

		/// <summary>
		/// Zero unless the confirmed row holds a sensor that is not yet configured.
		/// </summary>
		public ulong SelectedRomId;

		public ObservableCollection<WindowSearchDallasItem> ItemsDs
		{
			get { return _itemsDs; }
		}

		public bool AllComplete
		{
			get { return _allComplete; }
		}
		#endregion //Public members

		#region Constructor

		public WindowSearchDallas(MirevelDeviceModel model)
		{
			_model = model;

			// установленные в устройстве датчики для выделения
			_currentDs = new List<DallasRomId>();

			// Copies all DeviceBlockDallas.ROMS_COUNT configured slots, so slot positions stay
			// aligned with the indices stored in rows.
			if (_model != null)
			{
				for (int i = 0; i < DeviceBlockDallas.ROMS_COUNT; i++)
				{
					_currentDs.Add(_model.Config.BlockDallas.Roms[i]);
				}
			}

			#region Инициализация переменных

			_thread = null;
			_device = null;
			_itemsDs = new ObservableCollection<WindowSearchDallasItem>();
			_foundDs = new List<DallasRomId>();
			#endregion //Инициализация переменных

			InitializeComponent();

			Owner = Program.CurrentWindow;
			ShowInTaskbar = false;

			this.DataContext = this;
		}
		#endregion //Constructor

		#region События и обработчики событий

		#region Window Events

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			StartThread();
		}
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			StopThread();
		}
		private void StartThread()
		{
			// Ignored while a search runs, because _thread stays set until the thread finishes or
			// is stopped.
			if (_thread == null)
			{
				_thread = new ModuleThreadBase("ReadDallasSensors", ExecuteThread);
				_thread.Finished += OnThreadFinished;
				_thread.Callback += OnThreadCallback;
				_thread.StartThread();

				progressBarSearch.IsIndeterminate = true;
				buttonSearch.IsEnabled = false;
				buttonSearch.Content = "Идет поиск...";
			}
		}
		private void StopThread()
		{
			if (_thread != null)
			{
				// With Finished unsubscribed first, OnThreadFinished is not run for this thread,
				// and the controls are reset here.
				_thread.Finished -= OnThreadFinished;
				_thread.StopThread();

				_thread = null;

				progressBarSearch.IsIndeterminate = false;
				buttonSearch.IsEnabled = true;
				buttonSearch.Content = "Поиск";
			}
		}

		#endregion

		#region Thread Events

		void OnThreadCallback(object sender, object data)
		{
			string msg = data as string;
			if (msg != null)
			{
				WindowMessageBox.ShowError(msg);
			}
		}
		void OnThreadFinished(object sender, object data)
		{
			_thread = null;
			progressBarSearch.IsIndeterminate = false;
			buttonSearch.IsEnabled = true;
			buttonSearch.Content = "Поиск";
		}

		#endregion //Thread Events

		#region Local Events

		/// <summary>
		/// Start Execute Thread.
		/// </summary>
		void ExecuteThread()
		{
			// Runs on the worker thread. A null connection ends the search with the model's reason
			// text.
			_allComplete = false;
			DallasRomId[] romFound = null;

			_device = _model.GetDeviceConnect(_device);
			if (_device == null)
			{
				_thread.RaiseCallbackAsync(_model.GetDeviceConnectNullReason());
				return;
			}

			if (!_device.IsConnected)
			{
				_device.Connect(_model.Typ, _model.Serial, _thread.EventInterruptThread);
			}

			if (_device.IsConnected)
			{
				int cycles = 0;
				// Polls every 300 ms while the device reports the command-in-progress message. A
				// cancellation message ends the loop silently, and any other error is reported
				// once before stopping.
				while (true)
				{
					if (!_thread.IsRun)
						break; // Завершение по прерыванию потока

					romFound = _device.SearchTemperatureSensors();
					if (romFound != null)
						break; // Контроллер вернул положительный результат

					if (_device.LastError.Message != "Команда выполняется")
					{
						//Защита от отмены
						if (_device.LastError.Message.Contains("Операция отменена"))
							break;

						_thread.RaiseCallbackAsync(_device.LastError.Message);
						break; // Контроллер вернул негативный результат
					}

					//... надо ждать ответа контроллера
					if (_thread.WaitEvent(300) == ThreadWaitResult.Break)
						break; // Завершение по прерыванию потока

					cycles++;
				}

				// The table must have exactly TEMPERATURE_SENSORS_COUNT entries, and entries whose
				// Value64 is zero are skipped; a table of any other length raises a format error.
				if (romFound != null && romFound.Length == MirevelDeviceConnect.TEMPERATURE_SENSORS_COUNT)
				{
					_allComplete = true;
					_foundDs.Clear();
					for (int i = 0; i < MirevelDeviceConnect.TEMPERATURE_SENSORS_COUNT; i++)
					{
						if (romFound[i].Value64 != 0)
						{
							_foundDs.Add(romFound[i]);
						}
					}

					// The bound collection must change on the dispatcher thread; Invoke waits
					// until the rebuild is done.
					Application.Current.Dispatcher.Invoke(new Action(() => ItemsDsListRebuild()));
				}
				else if (romFound != null)
				{
					_thread.RaiseCallbackAsync("Неправильный формат датчиков температуры");
				}
			}
			else
			{
				//Защита от отмены
				if (!_device.LastError.Message.Contains("Операция отменена"))
					_thread.RaiseCallbackAsync(_device.LastError.Message);
			}

			// Disconnects and, if the connection is marked locked, clears the flag and releases
			// the monitor on _device.Lock; Monitor.Exit throws unless the calling thread holds
			// that monitor.
			if (_device != null)
			{
				if (_device.IsConnected)
				{
					_device.Disconnect(false);
				}
				if (_device.IsLocked)
				{
					_device.IsLocked = false;
					Monitor.Exit(_device.Lock);
				}
			}
		}

		void ItemsDsListRebuild()
		{
			_itemsDs.Clear();

			// useSensorId is the first configured slot with an equal Value64, or -1. E.g. a sensor
			// stored in the third slot gets 2, which the converter shows as sensor 3.
			int number = 0;
			for (int i = 0; i < _foundDs.Count; i++)
			{
				DallasRomId ds = _foundDs[i];
				int useSensorId = -1;
				for (int j = 0; j < _currentDs.Count; j++)
				{
					DallasRomId id = _currentDs[j];
					if (ds.Value64 != 0)
					{
						if (ds.Value64 == id.Value64)
						{
							useSensorId = j;
							break;
						}
					}
				}

				_itemsDs.Add(new WindowSearchDallasItem(++number, ds.Value64, useSensorId));
			}
		}


		/// <summary>
		/// Применить выбранный датчик для добавления в устройство.
		/// </summary>
		void ItemsDsApplySelection()
		{
			// формируем значение рома для установки
			SelectedRomId = 0;
			// A free sensor sets SelectedRomId and closes. A used sensor shows a warning, clears
			// AllComplete and closes with SelectedRomId at 0. With no single selection the window
			// closes with SelectedRomId 0 and AllComplete unchanged.
			if (listView1.SelectedItems.Count == 1)
			{
				WindowSearchDallasItem row = listView1.SelectedItems[0] as WindowSearchDallasItem;
				if (row != null)
				{
					if (row.UseSensor == -1) // не используется - можно установить
					{
						SelectedRomId = row.RomId.Value64;
					}
					else // используется
					{
						WindowMessageBox.ShowWarning("Ошибка добавления, выбранный датчик уже используется.");
						_allComplete = false;
						Close();
						return;
					}
				}

			}
			Close();
		}


		#endregion //Events

		#region Handled events
		private void buttonSearch_Click(object sender, RoutedEventArgs e)
		{
			StartThread();
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			ItemsDsApplySelection();
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			_allComplete = false;
			Close();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				_allComplete = false;
				Close();
			}
		}

		private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ItemsDsApplySelection();
			e.Handled = true;
		}

		#endregion
		#endregion //Handled events
	}
	#endregion //WindowSearchDallas

	#region WindowSearchDallasItem

	public class WindowSearchDallasItem
	{
		#region Поля

		public int Index { get; set; }

		public DallasRomId RomId { get; set; }

		public int UseSensor { get; set; }
		#endregion

		#region Конструктор

		/// <summary>
		/// Конструктор.
		/// </summary>
		public WindowSearchDallasItem() { }

		public WindowSearchDallasItem(int index, ulong romId, int useSensor)
		{
			Index = index;
			// The row keeps its own DallasRomId built from the 64-bit value.
			RomId = new DallasRomId(romId);
			UseSensor = useSensor;
		}
		#endregion
	}
	#endregion //WindowSearchDallasItem

	#region UseSensorValueConverter

	/// <summary>
	/// Maps a row's UseSensor slot index by parameter. For -1 it gives an empty title, true,
	/// Visible, black, bold and normal style. For a slot such as 2 it gives a title naming sensor
	/// 3, false, Hidden, gray, normal weight and italic. Any other parameter yields null.
	/// </summary>
	public class UseSensorTitleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string parametr = (string)parameter;
			int use = (int)value;

			// выделение текущего датчика в списке
			if (parametr == "0")
			{
				if (use == -1) // не используется
					return "";
				else
					return "Добавлен (датчик " + (use + 1) + ")";
			}
			else if (parametr == "1")
			{
				if (use == -1) // не используется
					return true;
				else
					return false;
			}
			else if (parametr == "2")
			{
				if (use == -1) // не используется
					return Visibility.Visible;
				else
					return Visibility.Hidden;
			}
			else if (parametr == "3")
			{
				if (use == -1) // не используется
					return Brushes.Black;
				else
					return Brushes.Gray;
			}
			else if (parametr == "4")
			{
				if (use == -1) // не используется
					return FontWeights.Bold;
				else
					return FontWeights.Normal;
			}
			else if (parametr == "5")
			{
				if (use == -1) // не используется
					return FontStyles.Normal;
				else
					return FontStyles.Italic;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion //UseSensorValueConverter

}
