/*
 * Reads or clears one journal bank of a device on a worker thread, with a progress window in front
 * of it. Window_Loaded sets the title and, for a read, asks how many events to fetch, then
 * StartThread runs ExecuteThread on a ModuleThreadBase. The worker reports through
 * RaiseCallbackAsync with JournalStatus values that OnThreadCallback maps to the Status, Progress
 * and Result properties. ExecuteThread holds the model lock, retries connect and read/clear until
 * it succeeds, is stopped or runs out of attempts, and then releases the connection and locks.
 * When Finished fires, OnThreadFinished closes the window only if _allComplete is still true.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace SharpLib
{
	public partial class WindowReadJournal : Window
	{
		private JournalBaseOperation _oper;
		private ModuleThreadBase _thread;
		private MirevelDeviceConnect _device;
		private MirevelDeviceModel _model;
		private MirevelDeviceModelConstJournal _journal;
		private Boolean _allComplete;
		/// <summary>
		/// Event limit handed to the journal for a read, where 65535 stands for "all".
		/// </summary>
		private int _maxEvents;
		/// <summary>
		/// RS-485 address used to build the Journal and to find the model that receives the events.
		/// </summary>
		private int _rs485Adr;

		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(String), typeof(WindowReadJournal), new PropertyMetadata("")); //status
		public String Status //status
		{
			get { return (String)GetValue(StatusProperty); }
			set { SetValue(StatusProperty, value); }
		}
		public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(Double), typeof(WindowReadJournal), new PropertyMetadata(0.0)); //progress
		public Double Progress //progress
		{
			get { return (Double)GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}
		public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(String), typeof(WindowReadJournal), new PropertyMetadata("")); //result
		public String Result //result
		{
			get { return (String)GetValue(ResultProperty); }
			set { SetValue(ResultProperty, value); }
		}
		public Boolean AllComplete
		{
			get { return this._allComplete; }
		}
		public ModuleThreadBase ThreadBase
		{
			get { return this._thread; }
		}
		public MirevelDeviceModel Model
		{
			get { return this._model; }
			set { this._model = value; }
		}
		public MirevelDeviceModelConstJournal Journal
		{
			get { return this._journal; }
			set { this._journal = value; }
		}

		public WindowReadJournal(int rs485Adr, JournalBaseOperation oper, MirevelDeviceModel model, MirevelDeviceModelConstJournal journal)
		{
			InitializeComponent();

			this.Owner = Program.CurrentWindow;
			this.ShowInTaskbar = false;

			// Binding to the window itself lets the XAML show the Status, Progress and Result
			// dependency properties.
			this.DataContext = this;

			this._oper = oper;
			this._model = model;
			this._journal = journal;
			this._device = null;
			this._thread = null;
			this._allComplete = false;
			this._maxEvents = 65535;
			this._rs485Adr = rs485Adr;
		}

		//	Window - события
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (this._oper == JournalBaseOperation.Read)
			{
				this.Title = "Чтение '" + _journal.Name + "', банк " + this._journal.Bank.ToString();
				this._maxEvents = 65535;
				WindowPromt wpeMaxEvents = new WindowPromt("Количество событий журнала", true, false);
				wpeMaxEvents.PART_comboBox.Items.Add("Все");
				wpeMaxEvents.PART_comboBox.Items.Add("10");
				wpeMaxEvents.PART_comboBox.Items.Add("50");
				wpeMaxEvents.PART_comboBox.Items.Add("100");
				wpeMaxEvents.PART_comboBox.Items.Add("500");
				wpeMaxEvents.PART_comboBox.Items.Add("1000");
				wpeMaxEvents.PART_comboBox.Items.Add("2000");
				wpeMaxEvents.PART_comboBox.Items.Add("3000");
				wpeMaxEvents.PART_comboBox.Items.Add("4000");
				wpeMaxEvents.PART_comboBox.Items.Add("5000");
				wpeMaxEvents.PART_comboBox.Items.Add("10000");
				wpeMaxEvents.PART_comboBox.Items.Add("15000");
				wpeMaxEvents.PART_comboBox.Items.Add("20000");
				wpeMaxEvents.PART_comboBox.SelectedValue = "Все";
				if (wpeMaxEvents.ShowDialog() == true)
				{
					// The first item leaves the limit at 65535. Otherwise the text is parsed with
					// ToIntEx(10), so choosing "500" gives 500, and text that parses to 0 falls
					// back to 65535.
					if (wpeMaxEvents.PART_comboBox.Text != "Все")
					{
						this._maxEvents = wpeMaxEvents.PART_comboBox.Text.ToIntEx(10);
						if (_maxEvents == 0)
						{
							this._maxEvents = 65535;
						}
					}
				}
				else
				{
					// Closing from the prompt returns before StartThread, so no worker is created.
					this.Close();
					return;
				}
			}
			else
			{
				this.Title = "Очистка '" + _journal.Name + "', банк " + this._journal.Bank.ToString();
			}
			this.StartThread();
		}
		private void OnThreadFinished(object sender, Object data)
		{
			this.PART_buttonClose.Content = "Закрыть";
			// Clearing _thread makes the next press of the close button close the window instead
			// of cancelling.
			_thread = null;
			if (this._allComplete == true)
			{
				this.Close();
			}
		}

		//	Поток
		public void StartThread()
		{
			if (_thread == null)
			{
				_thread = new ModuleThreadBase("SharpLib.ReadJournal", new ThreadStart(ExecuteThread));
				_thread.Finished += OnThreadFinished;
				_thread.Callback += OnThreadCallback;
				_thread.StartThread();
				this.PART_buttonClose.Content = "Отмена";
			}
		}
		public void StopThread()
		{
			if (_thread != null)
			{
				// Unsubscribes before stopping, so a stopped worker no longer updates the window
				// or closes it through Finished.
				_thread.Callback -= OnThreadCallback;
				_thread.Finished -= OnThreadFinished;
				_thread.StopThread();
				_thread = null;
			}
		}

		//	PART_buttonClose - события
		private void PART_buttonClose_Click(object sender, RoutedEventArgs e)
		{
			if (_thread != null)
			{
				this.StopThread();
				this.PART_buttonClose.Content = "Закрыть";
			}
			else
				this.Close();
		}
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			this.StopThread();
		}

		private void OnThreadCallback(object sender, Object data)
		{
			JournalStatus status = (JournalStatus)data;
			// A progress of -1 marks a final result message, 0 shows an indeterminate bar, and any
			// other value is shown as a determinate amount.
			if (status.Progress == -1)
			{
				this.PART_progressBar.IsIndeterminate = false;
				this.Result = status.Message;
			}
			else if (status.Progress == 0)
			{
				this.PART_progressBar.IsIndeterminate = true;
				this.Status = status.Message;
				this.Progress = status.Progress;
			}
			else
			{
				this.PART_progressBar.IsIndeterminate = false;
				this.Status = status.Message;
				this.Progress = status.Progress;
			}
		}
		private void ExecuteThread()
		{
			// Starts as true. Only a lock failure, a journal file that cannot be created (the
			// journal reports its error) or exhausted attempts clear it.
			this._allComplete = true;
			if (this._model.ModelLockTry() == false)
			{
				// Returns before the cleanup at the end, since the model lock was not taken and
				// there is nothing to release.
				this._thread.RaiseCallbackAsync(new JournalStatus(-1, "Идет обмен данными, канал связи с устройством занят"));
				this._allComplete = false;
				return;
			}
			bool bInit = true;
			Journal journal = new Journal(this._rs485Adr, this._thread, this._model.Typ);

			if (this._oper == JournalBaseOperation.Read)
			{
				journal.JournalMaxEvents = this._maxEvents;
				if (journal.JournalWriterOpen() == false)
				{
					bInit = false;
					this._allComplete = false;
				}
			}
			if (bInit == true)
			{
				// With DeviceIOAttempts set to 3, tries 0 to 2 run and the check at 3 ends the
				// loop. A setting of -1 never ends it this way.
				for (int attempts = 0; ; attempts++)
				{
					if ((attempts >= Program.Config.DeviceIOAttempts) && (Program.Config.DeviceIOAttempts != -1))
					{
						this._allComplete = false;
						break;
					}
					String err = "";

					if (this._thread.IsRun == false)
					{
						this._thread.RaiseCallbackAsync(new JournalStatus(-1, "Операция прервана"));
						break;
					}
					// The previous connection is passed back in, which lets later attempts reuse
					// it.
					this._device = this._model.GetDeviceConnect(this._device);
					if (this._device == null)
					{
						this._thread.RaiseCallbackAsync(new JournalStatus(0, this._model.ConnectTyp.ToText() + "..."));
						this._thread.RaiseCallbackAsync(new JournalStatus(-1, this._model.GetDeviceConnectNullReason()));
						Thread.Sleep(500);
						// Because continue still runs attempts++, a missing connection counts as
						// one attempt.
						continue;
					}
					journal.Device = this._device;
					if (this._device.IsConnected == false)
					{
						this._thread.RaiseCallbackAsync(new JournalStatus(0, this._device.ConnectTyp.ToText() + "..."));
						// Passes the thread's interrupt event to Connect along with the model type
						// and serial.
						this._device.Connect(this._model.Typ, this._model.Serial, this._thread.EventInterruptThread);
					}
					if (this._device.IsConnected == false)
					{
						err = this._device.LastError.Message;
					}
					else
					{
						journal.JournalBank = this._journal.Bank;

						// Cleared before each try, so a failed try leaves no partial events
						// behind.
						this._model.JournalEventsList.Clear();

						bool bReaded;
						if (this._oper == JournalBaseOperation.Read)
						{
							bReaded = journal.JournalLoad();
						}
						else
						{
							bReaded = journal.JournalClear();
						}

						if (bReaded == true)
						{
							if (this._model == null)
							{
								break;
							}
							// The loaded list goes to the model found by GetModelByAddr for the
							// RS-485 address, which need not be _model itself.
							MirevelDeviceModel model = this._model.GetModelByAddr(this._rs485Adr);
							if (model == null)
							{
								break;
							}

							model.JournalEventsList = journal.List;
							break;
						}
						else
						{
							err = journal.JournalError;
							this._device.DisconnectIfNotResponding();
						}
					}
					if (attempts == 0)
					{
						this._thread.RaiseCallbackAsync(new JournalStatus(-1, err));
					}
					else
					{
						// From the second try on, the attempt number is appended to the message.
						// For example, attempts = 2 shows ", попыток: 3".
						this._thread.RaiseCallbackAsync(new JournalStatus(-1, err + ", попыток: " + (attempts + 1).ToString()));
					}
					Thread.Sleep(500);
				}
			}
			// Runs on every path that reaches here, including a clear or a writer that failed to
			// open.
			journal.JournalWriterClose();
			if (this._device != null)
			{
				// Pcn connections are left connected, while other connection types are dropped.
				if ((this._device.ConnectTyp != DeviceConnectTyp.Pcn) && (this._device.IsConnected == true))
				{
					this._device.Disconnect(false);
				}
				// Releases the Monitor lock on the device's Lock object while IsLocked is set, and
				// clears the flag first.
				if (this._device.IsLocked == true)
				{
					this._device.IsLocked = false;
					Monitor.Exit(this._device.Lock);
				}
			}
			// Matches the successful ModelLockTry at the start of the method.
			this._model.ModelUnlock();
		}
	}
}
