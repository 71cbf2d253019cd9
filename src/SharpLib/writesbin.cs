/*
 * Window that writes a firmware file (.sbin or .sbinx) to a device, or to the device at a given
 * address under it, on a background thread. The chosen path is kept in Program.Config.SbinPath.
 * Start runs ExecuteThread in a ModuleThreadBase, which connects, sends each decoded block and
 * checks the reply, retrying up to the configured attempt count. The worker reports through
 * RaiseCallbackAsync, which OnThreadCallback turns into Status, Progress and Result. When the
 * worker finishes, OnThreadFinished re-enables Start and closes the window if every block was
 * accepted.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace SharpLib
{
    // Запись файла ПО
	public partial class WindowWriteSbin : Window
	{
		/// <summary>
		/// _thread is set by StartThread and cleared by OnThreadFinished or StopThread; _device is
		/// reused across attempts and released at the end of ExecuteThread.
		/// </summary>
		ModuleThreadBase _thread;
		MirevelDeviceModel _model;
		MirevelDeviceConnect _device;
		/// <summary>
		/// Set by the worker only when the last block went through; OnThreadFinished reads it to
		/// decide whether to close the window.
		/// </summary>
		bool _allComplete;
		int _adrTarget;
		string _descOverride;

		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register ( "Status", typeof(string), typeof(WindowWriteSbin), new PropertyMetadata("") );
		public string Status
		{
			get { return (string)GetValue(StatusProperty); }
			set { SetValue ( StatusProperty, value ); }
		}

		public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register ( "Progress", typeof(double), typeof(WindowWriteSbin), new PropertyMetadata((double)0) );
		public double Progress
		{
			get { return (double)GetValue(ProgressProperty); }
			set { SetValue ( ProgressProperty, value ); }
		}


		public static readonly DependencyProperty ResultProperty = DependencyProperty.Register ( "Result", typeof(string), typeof(WindowWriteSbin), new PropertyMetadata("") );
		public string Result
		{
			get { return (string)GetValue(ResultProperty); }
			set { SetValue ( ResultProperty, value ); }
		}

		public bool AllComplete
		{
			get { return _allComplete; }
		}

		public string SbinInfo
		{
			set { PART_textBoxInfoSbin.Text = value; }
		}

		public ModuleThreadBase ThreadBase
		{
			get { return _thread; }
		}

		public MirevelDeviceModel Model
		{
			get { return _model; }
			set { _model = value; }
		}

		public WindowWriteSbin(MirevelDeviceModel model, int addr, string descOverride)
		{
			this.InitializeComponent();
			this.Owner = Program.CurrentWindow;
			this.ShowInTaskbar = false;
			this.DataContext = this;
			_thread = null;
			_model = model;
			_device = null;
			_allComplete = false;

			_adrTarget = addr;
			_descOverride = descOverride;
		}

		private void Window_Loaded ( object sender, RoutedEventArgs e )
		{
			// Описание
			if ( _model != null )
			{
				// A positive address selects the sub-model at that address; otherwise the window
				// targets the model itself. The title shows Addr when it is positive and Serial
				// otherwise, and a non-empty override replaces the address, description and
				// version part.
				MirevelDeviceModel m = ( _adrTarget > 0 ) ? _model.GetModelByAddr(_adrTarget) : _model;
				if ( m != null )
				{
					string addr = m.Serial.ToString();
					if ( m.Addr > 0 )
					{
						addr = m.Addr.ToString();
					}

					string title = "Запись ПО: ";
					if ( _descOverride.Length > 0 )
					{
						title += _descOverride;
					}
					else
					{
						title += "[" + addr + "] - " + m.Desc + m.VersionTextGet();
					}
					if ( m.ObjName != "" )
					{
						title += " - " + m.ObjName;
					}
					Title = title;
				}
			}

			// Reloads the last used file, so its info is shown and the path is checked again.
			LoadSbinFile ( Program.Config.SbinPath );
		}

		/// <summary>
		/// Clears _thread so Start can run again; a fully completed write closes the window.
		/// </summary>
		private void OnThreadFinished ( object sender, object data )
		{
			_thread = null;
			PART_buttonStart.IsEnabled = true;
			if ( _allComplete )
			{
				Close();
			}
		}

		public void StartThread()
		{
			if ( _thread == null )
			{
				if ( _thread == null )
				{
					// Both events are attached before StartThread, and Start stays disabled until
					// OnThreadFinished re-enables it.
					_thread = new ModuleThreadBase("SharpLib.WriteSbin", new System.Threading.ThreadStart(ExecuteThread) );				
				}
				_thread.Finished += new ModuleThreadDelegate(OnThreadFinished);
				_thread.Callback += new ModuleThreadDelegate(OnThreadCallback);
				_thread.StartThread();
				PART_buttonStart.IsEnabled = false;
			}
		}


		public void StopThread()
		{
			if ( _thread != null )
			{
				// Finished is detached first, so a stop from the Close button or from Closing does
				// not reach OnThreadFinished and its Close call.
				_thread.Finished -= new ModuleThreadDelegate(OnThreadFinished);
				_thread.StopThread();
				_thread = null;
			}
		}


		private void PART_buttonBrowse_Click ( object sender, RoutedEventArgs e )
		{
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "ПО контроллера (*.sbin;*.sbinx)|*.sbin;*.sbinx";
			bool? result = ofd.ShowDialog(this);

			if ( result == true )
			{
				LoadSbinFile(ofd.FileName);
			}
		}


		/// <summary>
		/// Decodes from block 0 only to validate the file and show its info; the worker decodes it
		/// again with the target address and device family. Null or empty paths are ignored. On
		/// failure the saved path is cleared, so Start then warns that no file is chosen.
		/// </summary>
		public void LoadSbinFile(string path)
		{
			if ( path == null || path == "" )
			{
				return;
			}

			Sbin sbin = new Sbin();
			byte blockStart = 0;
			if ( sbin.DecodeFile(path, blockStart) == false )
			{
				WindowMessageBox.ShowError("Ошибка открытия файла: " + path );
				Program.Config.SbinPath = null;
				return;
			}

			Program.Config.SbinPath = path;
			PART_textBoxPathSbin.Text = path;
			SbinInfo = sbin.Info;
		}



		private void PART_buttonStart_Click ( object sender, RoutedEventArgs e )
		{
			// The worker reads the path from the config, not from the text box.
			if ( Program.Config.SbinPath == null || Program.Config.SbinPath == "" )
			{
				WindowMessageBox.ShowWarning("Файл программного обеспечения не выбран");
				return;
			}


			if ( _thread == null )
			{
				Result = "";
				StartThread();
			}
		}

		private void PART_buttonClose_Click ( object sender, RoutedEventArgs e )
		{
			StopThread();
		}

		private void Window_Closing ( object sender, System.ComponentModel.CancelEventArgs e )
		{
			StopThread();
		}


		private void OnThreadCallback ( object sender, object data )
		{
			// Progress -1 carries a line for Result and stops the indeterminate animation; 0
			// switches the bar to indeterminate; any other value is shown as a percentage.
			var status = (WriteSbinStatus)data;
			if ( status.Progress == -1 )
			{
				PART_progressBar.IsIndeterminate = false;
				Result = status.Message;
				return;
			}
			else if ( status.Progress == 0 )
			{
				PART_progressBar.IsIndeterminate = true;
				Status = status.Message;
				Progress = status.Progress;
				return;
			}
			
			PART_progressBar.IsIndeterminate = false;
			Status = status.Message;
			Progress = status.Progress;
		}

		
		void ExecuteThread()
		{
			_allComplete = false;
			// If the model is busy nothing was locked, so returning here also skips the unlock at
			// the end.
			if ( _model.ModelLockTry() == false )
			{
				_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Идет обмен данными, канал связи с устройством занят") );
				return;
			}

			// Для МИРАГ-М8-04 со старой ревизией процессора используется sbinx
			byte blockStart = 0;
			// Each pass decodes starting at blockStart. A second pass, with the next start block,
			// runs only when continueX is set by a processor-revision or device mismatch and the
			// file is .sbinx.
			while(true)
			{
				bool continueX = false;
				bool canSbinx = Program.Config.SbinPath.ToLower().EndsWith(".sbinx");

				// Декодируем sbin
				Sbin sbin = new Sbin(_adrTarget, MirevelDevices.IsSiberia(_model.Typ) );
				// On a failed decode the packet loop is skipped and control falls through to the
				// cleanup.
				bool decodeResult = sbin.DecodeFile(Program.Config.SbinPath, blockStart);
				if ( decodeResult == false )
				{
					_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Файл ПО декодирован с ошибкой, запись ПО отменена.") );
				}
			
				// Проблема перехода на Siberia - "Устройство требует RS232", приводит к несрабатыванию транзита, исправляем тут.
				if ( decodeResult == true && sbin.IsXmodem == true && _model.ConnectTyp != DeviceConnectTyp.Rs232 )
				{
					_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Устройство требует подключения через COM порт, проверьте настройки приложения") );
					decodeResult = false;
				}

				// Шагаем по блокам
				if ( decodeResult == true )
				{
					bool error_to_repeat = false;
					// Runs while attempts remain, forever when DeviceIOAttempts is -1, and past
					// the limit whenever error_to_repeat was set. An accepted packet resets attempt,
					// so the limit counts the failures of one packet only.
					for ( int attempt = 0; (attempt < Program.Config.DeviceIOAttempts || Program.Config.DeviceIOAttempts == -1) || error_to_repeat; attempt++ )
					{
						error_to_repeat = false;

						if ( !_thread.IsRun )
						{
							_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Операция прервана") );
							break;
						}

						// The Xmodem path uses its own connection getter; both getters are given
						// the previous _device.
						if ( sbin.IsXmodem == true )
						{
							_device = _model.GetDeviceConnectXmodem(_device);
						}
						else
						{
							_device = _model.GetDeviceConnect(_device);
						}


						// No connection is available: show the connecting step, then the model's
						// reason, and wait half a second before the next attempt.
						if ( _device == null )
						{
							_thread.RaiseCallbackAsync ( new WriteSbinStatus(0, Attributes.ToText(_model.ConnectTyp) + "...") );
							_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, _model.GetDeviceConnectNullReason()) );
							System.Threading.Thread.Sleep(500);
						}
						else
						{
							if ( _device.IsConnected == false )
							{
								if ( sbin.IsXmodem == true )
								{
									// With Xmodem, a fresh connection restarts from PacketNum -1
									// and asks the user to reset the device.
									sbin.PacketNum = -1; // 0xff - признак для ззапуска загрузчика
									_thread.RaiseCallbackAsync ( new WriteSbinStatus(0, Attributes.ToText(_device.ConnectTyp) + ", выполните сброс устройства...") );
								}
								else
								{
									_thread.RaiseCallbackAsync ( new WriteSbinStatus(0, Attributes.ToText(_device.ConnectTyp) + "...") );
								}
								_device.Connect ( _model.Typ, _model.Serial, _thread.EventInterruptThread );
							}

							if ( _device.IsConnected == true )
							{
								byte[] packetSend = sbin.GetBlock();
								// Percentage sent so far, from packet size, packet number and
								// total size; e.g. 256-byte packets at packet 10 of 25600 bytes
								// give 10.
								_thread.RaiseCallbackAsync ( new WriteSbinStatus((double)(sbin.PacketSize*sbin.PacketNum*100)/sbin.Header.SoftSize, "Передача пакета: " + (sbin.PacketNum + 2).ToString() ) );
								byte[] packetReceive = _device.WriteSbinPacket(_adrTarget, packetSend);
								if ( packetReceive != null )
								{
									// Проверка ответа
									var sbinResult = sbin.DecodeBlock(packetReceive);
									if ( sbinResult == SbinResult.Ok )
									{
										// Only an accepted packet restarts the attempt count; the
										// loop's increment makes it 0 for the next packet.
										attempt = -1;
										// Если последний блок, выходим из цикла
										if ( sbin.NextBlock() == false )
										{
											_allComplete = true;
											break;
										}
										_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "ОК") );
										// Keeps the loop condition true for the next packet even
										// when DeviceIOAttempts is 0.
										error_to_repeat = true;
									}
									else if ( ( sbinResult == SbinResult.ProcRevWrong || ( sbinResult == SbinResult.DeviceWrong && _model.Typ == MirevelDeviceTyp.Mirag_M8_04 ) ) && canSbinx == true )
									{
										// ДЛя МИРАГ-М8-04 сы старой ревизией процессора требуется sbinx
										continueX = true;
										break;
									}
									else if ( sbinResult == SbinResult.BaseWrong )
									{
										// Файл отличается версией базы, запросим подтверждение
										if ( WindowMessageBox.ShowQuestion( "Данное обновление ПО приведет к сбросу конфигурации прибора, при этом конфигурация в приложении сохранится, и ее можно будет записать в прибор. Продолжить?" ) == MessageBoxResult.Yes )
										{
											// Re-decodes the same file from the same start block
											// with the base change allowed. An Xmodem link is
											// dropped, so the next attempt reconnects and restarts
											// from PacketNum -1.
											sbin.IsForceVerBaseChange = true;
											decodeResult = sbin.DecodeFile(Program.Config.SbinPath, blockStart);
											if ( decodeResult == false )
											{
												_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Файл ПО декодирован с ошибкой, запись ПО отменена.") );
												break;
											}

											if ( sbin.IsXmodem == true && _device != null && _device.IsConnected == true )
											{
												_device.Disconnect(false);
											}
										}
										else
										{
											_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Файл ПО отличается версией базы, запись ПО отменена по запросу.") );
											break;
										}
										// Forces another pass of the loop, so the packet is sent
										// from the re-decoded file.
										error_to_repeat = true;
									}
									else
									{
										// A rejected reply counts as a failed attempt: report it,
										// drop an unresponsive link and pause 500 ms.
										_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, Sbin.ResultToString(sbinResult) ) );
										if ( _device != null && _device.IsConnected == true )
										{
											_device.DisconnectIfNotResponding();
										}
										System.Threading.Thread.Sleep(500);
									}
								}
								else
								{
									// Запись последнего блока отличается тем, что устройство перезагружается, и не отвечает
									if ( sbin.IsLastBlock() )
									{
										_allComplete = true;
										break;
									}

									// A missing reply before the last block is a failed attempt,
									// handled like a rejected one.
									_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, _device.LastError.Message ) );
									if ( _device != null && _device.IsConnected == true )
									{
										_device.DisconnectIfNotResponding();
									}
									System.Threading.Thread.Sleep(500);
								}
							}
							else
							{
								// Connect failed; from the second attempt on, the message adds the
								// count, e.g. attempt 1 shows 2.
								if ( attempt == 0 )
								{
									_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, _device.LastError.Message ) );
								}
								else
								{
									_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, _device.LastError.Message + ", попыток: " + (attempt+1).ToString() ) );
								}
								System.Threading.Thread.Sleep(500);
							}
						}
					} // for
				}

				// Второй прогон в случае x
				if ( continueX == false )
				{
					break;
				}
				blockStart++;
			}



			if ( _device != null )
			{
				// Pcn connections are left open; all other connections are closed after the write.
				if ( _device.ConnectTyp != DeviceConnectTyp.Pcn && _device.IsConnected )
				{
					// Отключаемся от устройства (кроме Pcn)
					_device.Disconnect(false);
				}
	
				// Releases the monitor on _device.Lock that IsLocked records, clearing the flag
				// before the exit.
				if ( _device.IsLocked == true )
				{
					_device.IsLocked = false;
					System.Threading.Monitor.Exit(_device.Lock);
				}
			}
			// Pairs with the ModelLockTry at the start of this method.
			_model.ModelUnlock();

			if ( _allComplete )
			{
				_thread.RaiseCallbackAsync ( new WriteSbinStatus(100, "Завершено" ) );

				// Задержка для устройств (кроме СКП) - Меркурий-Р30К устанавливается в контакторе и контакты дребезжат, добавляем это.
				if ( _model.Typ != MirevelDeviceTyp.SKP_08_02 && _model.Typ != MirevelDeviceTyp.SKP_08_03 && _model.Typ != MirevelDeviceTyp.SKP_12_01 )
				{
					// All device types but the three listed get a countdown from 59 down to 1, one
					// message per second, which ends early once the thread stops running.
					for ( int r=59; r>0; r-- )
					{
						_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "Подождите " + r.ToString() + " сек., устройство обновляет ПО. Не выключайте питание.") );
						if ( _thread.IsRun == false )
						{
							break;
						}
						System.Threading.Thread.Sleep(1000);
					}
				}

				_thread.RaiseCallbackAsync ( new WriteSbinStatus(-1, "ОК" ) );
			}
		}
	} // class
	
	
	
	// Статус записи - для колбэка
	public class WriteSbinStatus
	{
		/// <summary>
		/// -1 means a message for Result, 0 an indeterminate step and any other value a percentage,
		/// as OnThreadCallback reads them.
		/// </summary>
		public double Progress;
		public string Message;
		public WriteSbinStatus(double progress, string message)
		{
			Progress = progress;
			Message = message;			
		}
	}
} // /namespace
