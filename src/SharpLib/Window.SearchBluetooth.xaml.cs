/*
 * Lists Bluetooth devices found by a connected device and lets the user pick one, marking the
 * entry whose address is already stored in the model's configuration. Loading the window or
 * pressing the search button starts a ModuleThreadBase worker running ExecuteThread. The worker
 * connects, polls SearchBluetooth, keeps the entries with valid MAC addresses in _foundBluetooth
 * and rebuilds ItemsBluetooth on the UI thread. Error messages come back through the thread
 * callback, and the Finished event resets the button and progress bar. Closing the window stops
 * the worker, and the caller reads SelectedBluetoothId and AllComplete afterwards.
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

#endregion

namespace SharpLib
{
	#region WindowSearchBluetooth

	/// <summary>
	/// Interaction logic for WindowSearchBluetooth.xaml.
	/// </summary>
	public partial class WindowSearchBluetooth : Window
	{
		#region Fields

		/// <summary>
		/// Rows bound to the list view; they are rebuilt from _foundBluetooth on the UI thread
		/// after each accepted search.
		/// </summary>
		ObservableCollection<WindowSearchBluetoothItem> _itemsBluetooth;

		List<BluetoothId> _foundBluetooth;
		/// <summary>
		/// Addresses configured in the device; a found entry with an equal MAC string gets that
		/// entry's index in its row, and any other entry gets -1.
		/// </summary>
		List<BluetoothId> _currentBluetooth;

		ModuleThreadBase _thread;
		MirevelDeviceModel _model;
		MirevelDeviceConnect _device;

		/// <summary>
		/// Set only when the device returned a table of exactly five entries; the start of each
		/// search, Cancel and Escape clear it.
		/// </summary>
		bool _allComplete = false;
		#endregion //Fields

		#region Public members

		/// <summary>
		/// Stays null until the user confirms a single row; ItemsDsApplySelection resets it before
		/// checking the selection.
		/// </summary>
		public BluetoothId SelectedBluetoothId;

		public ObservableCollection<WindowSearchBluetoothItem> ItemsBluetooth
		{
			get { return _itemsBluetooth; }
		}

		public bool AllComplete
		{
			get { return _allComplete; }
		}
		#endregion //Public members

		#region Constructor

		public WindowSearchBluetooth(MirevelDeviceModel model)
		{
			_model = model;

			// установленный в устройстве датчик для выделения
			_currentBluetooth = new List<BluetoothId>();

			// With no model nothing is marked. The loop body runs once, so exactly one configured
			// address is compared.
			if (_model != null)
			{
				for (int i = 0; i < 1; i ++)
				{
					_currentBluetooth.Add(new BluetoothId(_model.Config.BlockBluetooth.BlueAdr));
				}   
			}

			#region Инициализация переменных

			_thread = null;
			_device = null;
			_itemsBluetooth = new ObservableCollection<WindowSearchBluetoothItem>();
			_foundBluetooth = new List<BluetoothId>();
			#endregion //Инициализация переменных

			InitializeComponent();

			Owner = Program.CurrentWindow;
			ShowInTaskbar = false;

			// Bindings in the window resolve against this instance, e.g. ItemsBluetooth.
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
			// A second click while a search runs does nothing, because _thread stays set until the
			// thread finishes or is stopped.
			if (_thread == null)
			{
				_thread = new ModuleThreadBase("SearchBluetooth", ExecuteThread);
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
				// Finished is unsubscribed before stopping, so OnThreadFinished is not run for
				// this thread; the controls are reset here instead.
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
			if(msg != null)
			{
				WindowMessageBox.ShowError(msg);
			}
		}
		/// <summary>
		/// Clearing _thread lets the next StartThread create a fresh worker.
		/// </summary>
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
			// Runs on the worker thread. GetDeviceConnect receives the previous connection and its
			// result replaces it; null means no connection, and the model supplies the reason text
			// that is reported.
			_allComplete = false;
			BluetoothId[] blueFound = null;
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
				// Polls every 300 ms. The loop ends on a non-null table, on any error other than
				// the command-in-progress message (that error is reported), or when the thread
				// stops or WaitEvent reports a break.
				while (true)
				{
					if (!_thread.IsRun)
						break; // Завершение по прерыванию потока

					blueFound = _device.SearchBluetooth();
					if (blueFound != null)
						break; // Контроллер вернул положительный результат

					if (_device.LastError.Message != "Команда выполняется")
					{
						_thread.RaiseCallbackAsync(_device.LastError.Message);
						break; // Контроллер вернул негативный результат
					}

					//... надо ждать ответа контроллера
					if (_thread.WaitEvent(300) == ThreadWaitResult.Break)
						break; // Завершение по прерыванию потока

					cycles++;
				}

				// Only a five-entry table is accepted, and entries whose MAC is not valid are
				// dropped; e.g. five entries with two valid MACs give two rows. A non-null table
				// of any other length is reported as a format error.
				if (blueFound != null && blueFound.Length == 5)
				{
					_allComplete = true;
					_foundBluetooth.Clear();
					for (int i = 0; i < 5; i++)
					{
						if (blueFound[i].MAC.IsValid())
						{
							_foundBluetooth.Add(blueFound[i]);
						}
					}

					// The rows are bound to the UI, so the rebuild runs on the dispatcher thread;
					// Invoke blocks the worker until it completes.
					Application.Current.Dispatcher.Invoke(new Action(() => ItemsDsListRebuild()));
				}
				else if (blueFound != null)
				{
					_thread.RaiseCallbackAsync("Неправильный формат таблицы устройств Bluetooth");
				}
			}
			else
			{
				_thread.RaiseCallbackAsync(_device.LastError.Message);
			}

			// Runs on every path except a null connection. It disconnects and, if the connection
			// is marked locked, clears the flag and releases the monitor on _device.Lock;
			// Monitor.Exit throws unless the calling thread holds that monitor.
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
			_itemsBluetooth.Clear();

			// Rows are numbered from 1 in found order. useBluetoothId is the index of the first
			// configured entry with an equal MAC string, e.g. 0 when the entry matches the single
			// configured address.
			int number = 0;
			for (int i = 0; i < _foundBluetooth.Count; i++)
			{
				BluetoothId blueId = _foundBluetooth[i];
				int useBluetoothId = -1;
				for (int j = 0; j < _currentBluetooth.Count; j++)
				{
					BluetoothId id = _currentBluetooth[j];
					if (blueId.MAC.IsValid())
					{
						if (blueId.MAC.MacString == id.MAC.MacString)
						{
							useBluetoothId = j;
							break;
						}
					}
				}

				_itemsBluetooth.Add(new WindowSearchBluetoothItem(++number, blueId, useBluetoothId));
			}
		}


		/// <summary>
		/// Only a single selected row closes the window with a result; with no selection the window
		/// stays open.
		/// </summary>
		void ItemsDsApplySelection()
		{
			SelectedBluetoothId = null;
			if (listView1.SelectedItems.Count == 1)
			{
				WindowSearchBluetoothItem row = listView1.SelectedItems[0] as WindowSearchBluetoothItem;
				if (row != null)
				{
					SelectedBluetoothId = row.BlueId;
					Close();
				}

			}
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

		/// <summary>
		/// Cancel and Escape clear AllComplete, so a caller can tell the dialog was abandoned even
		/// after a good search.
		/// </summary>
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
	#endregion //WindowSearchBluetooth

	#region WindowSearchBluetoothItem

	public class WindowSearchBluetoothItem
	{
		#region Поля

		public int Index { get; set; }

		public BluetoothId BlueId { get; set; }

		public string MacString { get; set; }

		public string NameString { get; set; }

		public int UseBluetooth { get; set; }
		#endregion

		#region Конструктор

		/// <summary>
		/// Конструктор.
		/// </summary>
		public WindowSearchBluetoothItem() { }

		public WindowSearchBluetoothItem(int index, BluetoothId blueId, int useBluetooth)
		{
			Index = index;
			BlueId = blueId;

			MacString = blueId.MAC.MacString;
			NameString = blueId.BTName;
			UseBluetooth = useBluetooth;
		}
		#endregion
	}
	#endregion //WindowSearchBluetoothItem

	#region UseBluetoothValueConverter

	/// <summary>
	/// Maps a row's UseBluetooth index to styling by the binding parameter. "4" gives normal weight
	/// for -1 and bold otherwise; "5" gives italic for -1 and normal otherwise; any other parameter
	/// yields null.
	/// </summary>
	public class UseBluetoothTitleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string parametr = (string)parameter;
			int use = (int)value;

			// выделение текущего датчика в списке
			if (parametr == "4")
			{
				if (use == -1) // не используется
					return FontWeights.Normal;
				else
					return FontWeights.Bold;
			}
			else if (parametr == "5")
			{
				if (use == -1) // не используется
					return FontStyles.Italic;
				else
					return FontStyles.Normal;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion //UseBluetoothValueConverter

}
