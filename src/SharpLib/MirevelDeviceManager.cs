/*
 * Holds the device models loaded from XML files in the devices folder, keeps them sorted by
 * serial, and pairs each model with connections that were reported for its serial before the model
 * existed. Connection settings and the PCN flag are stored here and pushed into every model and
 * its sub-devices whenever they change or a model is added. A task scheduler runs on top of this
 * list: DoTasksState collects the models that have enabled tasks, DoTasksTick is then called
 * repeatedly to serve one model at a time in serial order, and DoTasksStop cancels the work. Each
 * task runs as a small state machine driven through one of three reusable worker windows, and
 * _currentTasksModel and _currentTasksSerial carry the scheduler's position between ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace SharpLib
{
	public class MirevelDeviceManager : ModuleNotifyBase
	{
		#region private variables

		private SortableObservableCollection<MirevelDeviceModel> _models;
		/// <summary>
		/// Rebuilt by DoTasksState with each model that has at least one enabled task, kept in the
		/// order of _models (ascending serial). DoTasksTick picks from it, and DoTasksStop empties
		/// it, so ticks do nothing until DoTasksState runs again.
		/// </summary>
		private ObservableCollection<MirevelDeviceModel> _modelsHasTasks;
		private ObservableCollection<MirevelDeviceModel> _modelsMultiSti;
		/// <summary>
		/// Connections reported for serials that have no model yet, one list per channel.
		/// UpdateAttached moves an entry onto a model when that model is added, and Delete puts it
		/// back here.
		/// </summary>
		private ObservableCollection<MirevelDeviceNotInList> _connectNotInListPcn;
		private ObservableCollection<MirevelDeviceNotInList> _connectNotInListUsb;

		private MirevelDeviceModel _current;
		/// <summary>
		/// Model whose task is being advanced by DoTasksTick; null means the next tick chooses a
		/// model. Every path that ends a task sets it back to null so the rotation moves on.
		/// </summary>
		private MirevelDeviceModel _currentTasksModel;
		private MirevelDeviceModel _currentMultiSti;
		/// <summary>
		/// Serial of the last model served, starting at 0. It is not reset by DoTasksStop, so a
		/// restarted run continues after the last served serial.
		/// </summary>
		private uint _currentTasksSerial;
		/// <summary>
		/// Last connection settings given to UpdateConnectTyp, kept so the parameterless overload
		/// can apply them again to models added later.
		/// </summary>
		private string _connectTypStr;
		private string _rs232Port;
		private string _rs232Baudrate;
		private string _modemPort;
		private string _modemBaudrate;
		private string _modemInitString;
		private string _tcpAddress;
		private string _tcpPort;
		private bool _isPcnConnected;

		/// <summary>
		/// Worker windows are created on first use and reused by later tasks of the same kind.
		/// DoTasksStop drops them, so the next task builds a fresh one.
		/// </summary>
		private WindowWriteSbin _windowTaskFirmwareUpd;
		private WindowWriteReadBase _windowTaskWriteReadBase;
		private WindowReadJournal _windowTaskReadJournal;

		private string _wiaHost;
		private string _wiaToken;
		#endregion

		#region public variables
		public SortableObservableCollection<MirevelDeviceModel> Models
		{
			get { return _models; }
			set { _models = value; }
		}
		public MirevelDeviceModel Current
		{
			get { return _current; }
			// When the selection changes, the previous model is saved. A deleted model is skipped,
			// because Delete has already removed its file and saving would write it again.
			set
			{
				if (_current != value)
				{					
					MirevelDeviceModel l_old = _current;
					_current = value;
					// The notification is raised before the old model is saved, so listeners see
					// the new selection even if Save takes time.
					OnPropertyChanged("Current");
					if ((l_old != null) && (!l_old.IsDeviceDeleted))
					{
						l_old.Save();
					}
				}
			}
		}
		public MirevelDeviceModel CurrentMultiSti
		{
			get { return _currentMultiSti; }
			set { _currentMultiSti = value; }
		}

		public ObservableCollection<MirevelDeviceModel> ModelsMultiSti
		{
			get { return _modelsMultiSti; }
			set { _modelsMultiSti = value; }
		}


		public ObservableCollection<MirevelDeviceNotInList> ConnectNotInListPcn
		{
			get { return _connectNotInListPcn; }
		}
		public ObservableCollection<MirevelDeviceNotInList> ConnectNotInListUsb
		{
			get { return _connectNotInListUsb; }
		}
		public bool IsPcnConnected
		{
			get { return _isPcnConnected; }
		}
		public bool IsTasksRunning { get; set; }
		#endregion

		#region constructor

		public MirevelDeviceManager()
			: base()
		{
			_current = null;
			_currentMultiSti = null;
			_models = new SortableObservableCollection<MirevelDeviceModel>();
			_modelsHasTasks = new ObservableCollection<MirevelDeviceModel>();
			_modelsMultiSti = new ObservableCollection<MirevelDeviceModel>();
			_connectNotInListPcn = new ObservableCollection<MirevelDeviceNotInList>();
			_connectNotInListUsb = new ObservableCollection<MirevelDeviceNotInList>();
			_connectTypStr = "";
			_rs232Port = "";
			_rs232Baudrate = "";
			_modemPort = "";
			_modemBaudrate = "";
			_modemInitString = "";
			_tcpAddress = "";
			_tcpPort = "";
			_isPcnConnected = false;
			IsTasksRunning = false;
			_currentTasksModel = null;
			_currentTasksSerial = 0;
			_windowTaskFirmwareUpd = null;
			_windowTaskWriteReadBase = null;
			_windowTaskReadJournal = null;
			_wiaHost = "";
			_wiaToken = "";
		}
		#endregion

		/// <summary>
		/// Looks for a pending connection with this model's serial in each channel list. On a match
		/// it copies the connection and its online state onto the model and removes the entry, so a
		/// connection belongs to either a model or a list, never both. Removing inside foreach only
		/// works because break follows at once; without it the enumeration would fail on the
		/// changed collection.
		/// </summary>
		private void UpdateAttached(MirevelDeviceModel model)
		{
			foreach (MirevelDeviceNotInList c in ConnectNotInListPcn)
			{
				if (c.Serial == model.Serial)
				{
					model.AttachedConnectPcn = c.Connect;
					model.OnlinePcn = c.Online;
					ConnectNotInListPcn.Remove(c);
					break;
				}
			}
			foreach (MirevelDeviceNotInList c in ConnectNotInListUsb)
			{
				if (c.Serial == model.Serial)
				{
					model.AttachedConnectUsb = c.Connect;
					model.OnlineUsb = c.Online;
					ConnectNotInListUsb.Remove(c);
					break;
				}
			}
		}

		/// <summary>
		/// Applies the stored settings again; Add calls it so a new model gets the same connection
		/// type and ports as the rest.
		/// </summary>
		public void UpdateConnectTyp()
		{
			UpdateConnectTyp(_connectTypStr, _rs232Port, _rs232Baudrate, _modemPort, _modemBaudrate, _modemInitString, _tcpAddress, _tcpPort, _wiaHost, _wiaToken);
		}
		/// <summary>
		/// Stores all settings first, then maps the text to a connection type by comparing it with
		/// Attributes.ToText of each candidate. For example, if connectTypStr equals the text for
		/// Tcp, every model and every entry in its Devices gets Tcp along with all ports, addresses
		/// and the host and token. If the text matches none, the settings are still stored but no
		/// model is changed.
		/// </summary>
		public void UpdateConnectTyp(string connectTypStr, string rs232Port, string rs232Baudrate, string modemPort, string modemBaudrate, string modemInitString, string tcpAddress, string tcpPort, string wiaHost, string wiaToken)
		{
			_connectTypStr = connectTypStr;
			_rs232Port = rs232Port;
			_rs232Baudrate = rs232Baudrate;
			_modemPort = modemPort;
			_modemBaudrate = modemBaudrate;
			_modemInitString = modemInitString;
			_tcpAddress = tcpAddress;
			_tcpPort = tcpPort;
			_wiaHost = wiaHost;
			_wiaToken = wiaToken;

			DeviceConnectTyp l_typ = DeviceConnectTyp.Unknow;
			if (connectTypStr == Attributes.ToText(DeviceConnectTyp.Usb))
			{
				l_typ = DeviceConnectTyp.Usb;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.Pcn))
			{
				l_typ = DeviceConnectTyp.Pcn;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.PcnDrive))
			{
				l_typ = DeviceConnectTyp.PcnDrive;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.Rs232))
			{
				l_typ = DeviceConnectTyp.Rs232;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.Data))
			{
				l_typ = DeviceConnectTyp.Data;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.GprsIncoming))
			{
				l_typ = DeviceConnectTyp.GprsIncoming;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.Tcp))
			{
				l_typ = DeviceConnectTyp.Tcp;
			}
			else if (connectTypStr == Attributes.ToText(DeviceConnectTyp.Wia))
			{
				l_typ = DeviceConnectTyp.Wia;
			}

			if (l_typ != DeviceConnectTyp.Unknow)
			{
				foreach (MirevelDeviceModel model in _models)
				{
					model.ConnectTyp = l_typ;
					model.Rs232Port = rs232Port;
					model.Rs232Baudrate = rs232Baudrate;
					model.ModemPort = modemPort;
					model.ModemBaudrate = modemBaudrate;
					model.ModemInitString = modemInitString;
					model.TcpAddress = tcpAddress;
					model.TcpPort = tcpPort;
					model.WiaHost = wiaHost;
					model.WiaToken = wiaToken;

					foreach (MirevelDeviceModel modelMulti in model.Devices)
					{
						modelMulti.ConnectTyp = l_typ;
						modelMulti.Rs232Port = rs232Port;
						modelMulti.Rs232Baudrate = rs232Baudrate;
						modelMulti.ModemPort = modemPort;
						modelMulti.ModemBaudrate = modemBaudrate;
						modelMulti.ModemInitString = modemInitString;
						modelMulti.TcpAddress = tcpAddress;
						modelMulti.TcpPort = tcpPort;
						modelMulti.WiaHost = wiaHost;
						modelMulti.WiaToken = wiaToken;
					}
				}
			}
		}

		/// <summary>
		/// Applies the stored flag again; Add calls it so a new model reports the same PCN state as
		/// the others.
		/// </summary>
		public void UpdatePcnConnected()
		{
			UpdatePcnConnected(_isPcnConnected);
		}
		/// <summary>
		/// The flag is written to each top-level model and to each entry in its Devices, matching
		/// how UpdateConnectTyp propagates settings.
		/// </summary>
		public void UpdatePcnConnected(bool isPcnConnected)
		{
			_isPcnConnected = isPcnConnected;
			foreach (MirevelDeviceModel model in _models)
			{
				model.IsPcnConnected = isPcnConnected;

				foreach (MirevelDeviceModel modelMulti in model.Devices)
				{
					modelMulti.IsPcnConnected = isPcnConnected;
				}
			}
		}

		/// <summary>
		/// Rebuilds the list from Program.DirName plus "\devices". A missing folder leaves the list
		/// empty. A file that cannot be deserialized is reported in a message box and skipped, and
		/// the others still load. Returns true in every case.
		/// </summary>
		public bool LoadAll()
		{
			bool l_ret = true;
			_models.Clear();

			string l_dir = Program.DirName + @"\devices";
			if (System.IO.Directory.Exists(l_dir))
			{
				string[] l_files = System.IO.Directory.GetFiles(l_dir, @"*.xml");
				int l_compatibility = 0;
				string l_compatibility_str = "";
				foreach (string l_file in l_files)
				{
					MirevelDeviceModel l_tmp_model_xml = (MirevelDeviceModel)Xmler.LoadSerialize(l_file, typeof(MirevelDeviceModel));
					if (l_tmp_model_xml != null)
					{
						// ProcessAfterDeserialize runs on each loaded model before it is added;
						// its true result is counted here.
						if (l_tmp_model_xml.ProcessAfterDeserialize())
						{
							l_compatibility++;
						}

						_models.Add(l_tmp_model_xml);
					}
					else
					{
						System.Windows.MessageBox.Show(
							"Ошибка загрузки файла конфигурации устройства" + "\n" +
							l_file + "\n" +
							"Вероятная причина - один или несколько параметров имеют неизвестные для данной версии приложения значения" + "\n" +
							"1. Проверьте что вы используете максимально новую версию приложения." + "\n" +
							"2. Если проблема осталась, создайте устройство заново, затем прочитайте конфигурацию с устройства",
							"Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
					}
				}
				// Files come back in file-system order, so the list is sorted by serial here. The
				// task rotation in DoTasksTick relies on this ascending order.
				_models.Sort(x => x.Serial, ListSortDirection.Ascending);

				if(l_compatibility_str != "")
				{
					System.Windows.MessageBox.Show(l_compatibility_str, "Обнаружена несовместимая конфигурация", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				}
			}
			return l_ret;
		}
		/// <summary>
		/// Saves only the selected model; other models are saved when the selection moves away from
		/// them, or by Add when asked.
		/// </summary>
		public void Save()
		{
			if(_current != null)
			{
				_current.Save();
			}
		}

		/// <summary>
		/// Linear scan returning the first model with the serial, or null. Add rejects duplicates,
		/// so at most one can match.
		/// </summary>
		public MirevelDeviceModel Search(uint serial)
		{
			foreach (MirevelDeviceModel smodel in _models)
			{
				if (smodel.Serial == serial)
				{
					return smodel;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new model with an empty tree structure and relay group. A Sibir_100 also gets
		/// two modules of unknown terminal type at 129 and 130. The rest, including the duplicate
		/// check, is done by the other Add overload.
		/// </summary>
		public MirevelDeviceModel Add(MirevelDeviceTyp typ, uint serial, bool save, bool showWarning)
		{
			MirevelDeviceModel model = new MirevelDeviceModel(typ, serial);
			model.TreeStructure = new DeviceTreeStructure();
			model.ReleGroup = new DeviceReleGroup();
			if (typ == MirevelDeviceTyp.Sibir_100)
			{
				model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Unknown, 129);
				model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Unknown, 130);
			}
			return Add(model, save, showWarning);
		}

		/// <summary>
		/// These setup calls run before the duplicate check, so a model that is then rejected has
		/// still been modified.
		/// </summary>
		public MirevelDeviceModel Add(MirevelDeviceModel model, bool save, bool showWarning)
		{
			model.ModelWasNeverRead = true;
			model.SetRs485();
			model.SetRelays();
			model.SetPartite2();

			// A serial that already exists returns null; the warning is shown only when
			// showWarning is set. TestCreateDevices relies on this null to retry.
			if (Search(model.Serial) != null)
			{
				if (showWarning)
				{
					WindowMessageBox.ShowWarning("Устройство с номером " + model.Serial.ToString() + " уже существует");
				}
				return null;
			}

			// Pending connections are attached before the model joins the list, so it starts with
			// its channel and online state already set.
			UpdateAttached(model);

			_models.Add(model);
			// The list is sorted again after each insert to keep the ascending-serial order that
			// the task rotation needs.
			_models.Sort(x => x.Serial, ListSortDirection.Ascending);
			if (model != null)
			{
				if (save)
				{
					model.Save();
				}

				// The stored connection settings and PCN flag are applied again to all models, so
				// the new model matches them.
				UpdateConnectTyp();
				UpdatePcnConnected();
			}

			return model;
		}

		/// <summary>
		/// Removes the model and its file, then marks it deleted so the Current setter will not
		/// save it back. Any attached PCN or USB connection returns to its pending list with the
		/// model's last online state, so a later Add of the same serial picks it up again. Returns
		/// false when the serial is unknown.
		/// </summary>
		public bool Delete(uint serial)
		{
			MirevelDeviceModel model = Search(serial);
			if (model != null)
			{
				_models.Remove(model);
				Files.DeleteFile(model.GetDeviceFileName());
				model.IsDeviceDeleted = true;
				if (model.AttachedConnectPcn != null)
				{
					ConnectNotInListPcn.Add(new MirevelDeviceNotInList(model.AttachedConnectPcn, model.Serial, model.OnlinePcn));
					model.AttachedConnectPcn = null;
				}
				if (model.AttachedConnectUsb != null)
				{
					ConnectNotInListUsb.Add(new MirevelDeviceNotInList(model.AttachedConnectUsb, model.Serial, model.OnlineUsb));
					model.AttachedConnectUsb = null;
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Recounts task totals and rebuilds _modelsHasTasks, so it must run before DoTasksTick has
		/// anything to serve. countTasks counts enabled tasks only. countDone (error code 1) and
		/// countErrors (negative code) count every task, enabled or not. For example, a model with
		/// tasks {enabled, code 1}, {disabled, code -4} and {disabled, code 0} adds 1 task, 1 done
		/// and 1 error, and counts as one controller.
		/// </summary>
		public void DoTasksState(ref int countControllers, ref int countTasks, ref int countDone, ref int countErrors)
		{
			countControllers = 0;
			countTasks = 0;
			countDone = 0;
			countErrors = 0;
			_modelsHasTasks.Clear();

			foreach (MirevelDeviceModel model in _models)
			{
                bool l_has_task = false;
				foreach (MirevelDeviceTask task in model.TaskCollOrdered)
				{
					if (task.TaskIsEnabled)
					{
						countTasks++;
                        l_has_task = true;
					}
					if (task.TaskError == 1)
					{
						countDone++;
					}
					else if (task.TaskError < 0)
					{
						countErrors++;
					}
				}

                if (l_has_task)
                {
                    _modelsHasTasks.Add(model);
                }
			}
            countControllers = _modelsHasTasks.Count;
		}
		/// <summary>
		/// A worker thread is stopped only if it still exists. Each window reference is then
		/// dropped either way.
		/// </summary>
		public void DoTasksStop()
		{
			if (_windowTaskFirmwareUpd != null)
			{
				if (_windowTaskFirmwareUpd.ThreadBase != null)
				{
					_windowTaskFirmwareUpd.StopThread();
				}
				_windowTaskFirmwareUpd = null;
			}
			if (_windowTaskWriteReadBase != null)
			{
				if (_windowTaskWriteReadBase.ThreadBase != null)
				{
					_windowTaskWriteReadBase.StopThread();
				}
				_windowTaskWriteReadBase = null;
			}
			if (_windowTaskReadJournal != null)
			{
				if (_windowTaskReadJournal.ThreadBase != null)
				{
					_windowTaskReadJournal.StopThread();
				}
				_windowTaskReadJournal = null;
			}
			// Only the first task that is still active on the current model is marked as
			// interrupted, with error -2 and state 0, so the next selection sees it as idle.
			if (_currentTasksModel != null)
			{
				foreach (MirevelDeviceTask task in _currentTasksModel.TaskCollOrdered)
				{
					if (task.TaskActiveState != 0)
					{
						task.TaskStatus = "Прервано пользователем";
						task.TaskActiveState = 0;
						task.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
						task.TaskError = -2;
						break;
					}
				}

				_currentTasksModel = null;
			}


            // Emptying the list makes DoTasksTick return without work until DoTasksState runs
            // again.
            _modelsHasTasks.Clear();
		}
		/// <summary>
		/// Called repeatedly. When no model is in progress it picks the next one in rotation, then
		/// advances that model's active task by one step. It returns a model only on the tick where
		/// a full base read finishes, and null otherwise.
		/// </summary>
		public MirevelDeviceModel DoTasksTick()
		{
			MirevelDeviceModel mdl_ret = null;

			if (_currentTasksModel == null)
			{
                if (_modelsHasTasks.Count > 0)
                {
                    // The first listed model's connection type decides which online check applies
                    // to all candidates.
                    if (_modelsHasTasks[0].ConnectTyp == DeviceConnectTyp.Usb)
                    {
                        // Rotation over the serial-sorted list: take the first online model with a
                        // serial above the last one served, otherwise wrap around to the first
                        // online model at or below it. With online serials 10, 20 and 30 and last
                        // 20, it picks 30; with last 30, it wraps to 10. If none are online,
                        // nothing is picked this tick.
                        foreach (MirevelDeviceModel model in _modelsHasTasks)
                        {
                            if ((_currentTasksSerial < model.Serial) && (model.OnlineUsb == MirevelOnline.Usb))
                            {
                                _currentTasksModel = model;
                                break;
                            }
                        }
                        if (_currentTasksModel == null)
                        {
                            foreach (MirevelDeviceModel model in _modelsHasTasks)
                            {
                                if ((_currentTasksSerial >= model.Serial) && (model.OnlineUsb == MirevelOnline.Usb))
                                {
                                    _currentTasksModel = model;
                                    break;
                                }
                            }
                        }
                    }
                    else if ((_modelsHasTasks[0].ConnectTyp == DeviceConnectTyp.Pcn) || (_modelsHasTasks[0].ConnectTyp == DeviceConnectTyp.PcnDrive))
                    {
                        foreach (MirevelDeviceModel model in _modelsHasTasks)
                        {
                            if ((_currentTasksSerial < model.Serial) && (model.OnlinePcn == MirevelOnline.Online))
                            {
                                _currentTasksModel = model;
                                break;
                            }
                        }
                        if (_currentTasksModel == null)
                        {
                            foreach (MirevelDeviceModel model in _modelsHasTasks)
                            {
                                if ((_currentTasksSerial >= model.Serial) && (model.OnlinePcn == MirevelOnline.Online))
                                {
                                    _currentTasksModel = model;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other connection types do not check whether the device is online. The
                        // first listed model is the default, which is the wrap-around choice, and
                        // a model with a higher serial than the last one served replaces it.
                        _currentTasksModel = _modelsHasTasks[0];
                        foreach (MirevelDeviceModel model in _modelsHasTasks)
                        {
                            if (_currentTasksSerial < model.Serial)
                            {
                                _currentTasksModel = model;
                                break;
                            }
                        }
                        if (_currentTasksModel == null)
                        {
                            foreach (MirevelDeviceModel model in _modelsHasTasks)
                            {
                                if (_currentTasksSerial >= model.Serial)
                                {
                                    _currentTasksModel = model;
                                    break;
                                }
                            }
                        }
                    }
                }
			}

			if (_currentTasksModel != null)
			{
				// Records the served serial at once, so the next selection starts after this
				// model.
				_currentTasksSerial = _currentTasksModel.Serial;
				MirevelDeviceTask tskActive = null;
				if (tskActive == null)
				{
					// A task that is already in progress (nonzero state) is continued before any
					// new task is started.
					foreach (MirevelDeviceTask task in _currentTasksModel.TaskCollOrdered)
					{
						if (task.TaskActiveState != 0)
						{
							tskActive = task;
							break;
						}
					}
				}
				if (tskActive == null)
				{
					// Otherwise the first enabled task whose error code is not 1 is started in
					// state 1. Only code 1 counts as finished, so tasks that ended with a negative
					// code are picked again.
					foreach (MirevelDeviceTask task in _currentTasksModel.TaskCollOrdered)
					{
						if ((task.TaskIsEnabled) && (task.TaskError != 1))
						{
							task.TaskActiveState = 1;
							tskActive = task;
							break;
						}
					}
				}
                if (tskActive != null)
                {
                    // The error code is cleared on every tick of the active task; the step
                    // handlers set the final code when the task ends.
                    tskActive.TaskError = 0;
                    if (tskActive.TaskTyp == TaskType.FirmwareUpdate)
                    {
                        DoTasksTickFirmwareUpd(ref tskActive);
                    }
                    else if ((tskActive.TaskTyp == TaskType.ClearJWork) || (tskActive.TaskTyp == TaskType.ClearJService) ||
                                (tskActive.TaskTyp == TaskType.ClearJTelem) || (tskActive.TaskTyp == TaskType.ClearJCoord))
                    {
                        DoTasksTickReadJournal(ref tskActive);
                    }
                    else if ((tskActive.TaskTyp == TaskType.BaseAllWrite) || (tskActive.TaskTyp == TaskType.BaseAllRead))
                    {
                        mdl_ret = DoTasksTickWriteReadBase(ref tskActive);
                    }
                    else if (tskActive.TaskTyp == TaskType.BaseVerRead)
                    {
                        DoTasksTickWriteReadBase(ref tskActive);
                    }
                    else
                    {
                        // An unsupported type ends with -1 and frees the scheduler for the next
                        // model.
                        tskActive.TaskStatus = "Ошибка: Тип задачи не поддерживается";
                        tskActive.TaskError = -1;
                        _currentTasksModel = null;
                    }
                }
                else
                {
                    // No enabled, unfinished task is left on this model, so the next tick moves on
                    // in rotation.
                    _currentTasksModel = null;
                }
			}
			return mdl_ret;
		}

		/// <summary>
		/// Task states: 1 checks the file and starts the worker; 2 polls until the worker thread is
		/// gone. Success is judged by 100% progress, which leads to state 3 and then to OK on the
		/// next tick. Failure ends with -4. A missing or empty firmware path, or a file that does
		/// not decode, gives -5 and starts no worker.
		/// </summary>
		private void DoTasksTickFirmwareUpd(ref MirevelDeviceTask tskActive)
		{
			// State 1 validates and starts the worker, state 2 polls it, and any value other than
			// 0, 1 or 2 finishes the task.
			switch (tskActive.TaskActiveState)
			{
				case 1:
					{
						if (tskActive.TaskParam1.Length < 1)
						{
							tskActive.TaskStatus = "Не указан путь файла ПО";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = -5;
							_currentTasksModel = null;
							return;
						}
						if (!Files.IsFile(tskActive.TaskParam1))
						{
							tskActive.TaskStatus = "Не правильно указан путь файла ПО";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = -5;
							_currentTasksModel = null;
							return;
						}

						if (_windowTaskFirmwareUpd == null)
						{
							_windowTaskFirmwareUpd = new WindowWriteSbin(_currentTasksModel, 0, "");
						}
						_windowTaskFirmwareUpd.Model = _currentTasksModel;
						_windowTaskFirmwareUpd.Progress = 0;
						_windowTaskFirmwareUpd.LoadSbinFile(tskActive.TaskParam1);
						// A null Program.Config.SbinPath after the load is taken as the sign that
						// the file could not be opened.
						if (Program.Config.SbinPath == null)
						{
							tskActive.TaskStatus = "Ошибка открытия файла ПО";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = -5;
							_currentTasksModel = null;
							return;
						}
						_windowTaskFirmwareUpd.StartThread();

						tskActive.TaskActiveState = 2;
						break;
					}

				case 2:
					{
						if (_windowTaskFirmwareUpd.ThreadBase == null)
						{
							if (_windowTaskFirmwareUpd.Progress == 100)
							{
								tskActive.TaskActiveState = 3;
							}
							else
							{
								tskActive.TaskStatus = _windowTaskFirmwareUpd.Status;
								if (_windowTaskFirmwareUpd.Result.Length > 0)
								{
									tskActive.TaskStatus += @"; " + _windowTaskFirmwareUpd.Result;
								}
								tskActive.TaskActiveState = 0;
								tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
								tskActive.TaskError = -4;
								_currentTasksModel = null;
							}
						}
						else
						{
							if (_windowTaskFirmwareUpd.Progress > 0)
							{
								// The progress is cut to an integer for display; for example, a
								// status "X" at 42.7 gives "X, выполнено 42%", followed by "; "
								// and the result text when there is one.
								tskActive.TaskStatus = _windowTaskFirmwareUpd.Status + @", выполнено " + ((int)_windowTaskFirmwareUpd.Progress).ToString() + @"%";
							}
							else
							{
								tskActive.TaskStatus = _windowTaskFirmwareUpd.Status;
							}
							if (_windowTaskFirmwareUpd.Result.Length > 0)
							{
								tskActive.TaskStatus += @"; " + _windowTaskFirmwareUpd.Result;
							}
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
						}
						break;
					}

				case 0:
					{
						break;
					}

				default:
					{
	
							// Reached on the tick after state 3 was set, so success is reported
							// one tick after the worker ends.
							tskActive.TaskStatus = "ОК";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = 1;
							_currentTasksModel = null;

						break;
					}
			}
		}
		/// <summary>
		/// Runs full base write, full base read and version read through one hidden window, using
		/// the same 1, 2, done state flow as the firmware task. It returns the model only when a
		/// full read completes.
		/// </summary>
		private MirevelDeviceModel DoTasksTickWriteReadBase(ref MirevelDeviceTask tskActive)
		{
			MirevelDeviceModel mdl_ret = null;

			switch (tskActive.TaskActiveState)
			{
				case 1:
					{
						if (_windowTaskWriteReadBase == null)
						{
							_windowTaskWriteReadBase = new WindowWriteReadBase(DeviceBaseOperation.Unknow, _currentTasksModel);
						}
						// The window is reused, so IsSmartIO is reset to false each time and
						// turned on only for a full write when Program.Config.SmartIO is 1.
						_windowTaskWriteReadBase.IsInvisible = true;
						_windowTaskWriteReadBase.IsSmartIO = false;

						_windowTaskWriteReadBase.Model = _currentTasksModel;
						if (tskActive.TaskTyp == TaskType.BaseAllWrite)
						{
							_windowTaskWriteReadBase.IsSmartIO = (Program.Config.SmartIO == 1);
							_windowTaskWriteReadBase.Oper = DeviceBaseOperation.Write;
						}
						else if (tskActive.TaskTyp == TaskType.BaseAllRead)
						{
							_windowTaskWriteReadBase.Oper = DeviceBaseOperation.Read;
						}
						else if (tskActive.TaskTyp == TaskType.BaseVerRead)
						{
							// For a version read, all block operation flags are cleared and only
							// the version block is marked for reading, so the command touches
							// nothing else.
							_currentTasksModel.RecursiveBlockOperationClear();
							_currentTasksModel.Config.BlockVersion.IsRead = true;
							_windowTaskWriteReadBase.Oper = DeviceBaseOperation.Command;
						}
						else
						{
							tskActive.TaskStatus = "Не правильно указан тип задачи";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = -15;
							_currentTasksModel = null;
							// An unexpected type ends with -15 before any thread starts; state 0
							// keeps this handler from running again.
							break; ;
						}

						_windowTaskWriteReadBase.StartThread();

						tskActive.TaskActiveState = 2;
						break;
					}

				case 2:
					{
						if (_windowTaskWriteReadBase.ThreadBase == null)
						{
							// Success is judged by AllComplete, not by progress; any other ending
							// gives -4 with the window's status and result text.
							if (_windowTaskWriteReadBase.AllComplete)
							{
								tskActive.TaskActiveState = 3;
							}
							else
							{
								tskActive.TaskStatus = _windowTaskWriteReadBase.Status;
								if (_windowTaskWriteReadBase.Result.Length > 0)
								{
									tskActive.TaskStatus += @"; " + _windowTaskWriteReadBase.Result;
								}
								tskActive.TaskActiveState = 0;
								tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
								tskActive.TaskError = -4;
								_currentTasksModel = null;
							}
						}
						else
						{
							if (_windowTaskWriteReadBase.Progress > 0)
							{
								tskActive.TaskStatus = _windowTaskWriteReadBase.Status + @", выполнено " + ((int)_windowTaskWriteReadBase.Progress).ToString() + @"%";
							}
							else
							{
								tskActive.TaskStatus = _windowTaskWriteReadBase.Status;
							}
							if (_windowTaskWriteReadBase.Result.Length > 0)
							{
								tskActive.TaskStatus += @"; " + _windowTaskWriteReadBase.Result;
							}
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
						}
						break;
					}

				case 0:
					{
						break;
					}

				default:
					{
                        // After a full write or read the model counts as read. Only a full read
                        // passes the model back through DoTasksTick's return value.
                        if ((tskActive.TaskTyp == TaskType.BaseAllWrite) || (tskActive.TaskTyp == TaskType.BaseAllRead))
                        {
                            _currentTasksModel.ModelWasNeverRead = false;
                        }
                        if (tskActive.TaskTyp == TaskType.BaseAllRead)
                        {
                            mdl_ret = _currentTasksModel;
                        }

						tskActive.TaskStatus = "ОК";
						tskActive.TaskActiveState = 0;
						tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
						tskActive.TaskError = 1;
						_currentTasksModel = null;

						break;
					}
			}
			return mdl_ret;
		}

		/// <summary>
		/// Clears device journals with a window built for the Delete operation. Each task type is
		/// mapped to one journal by its exact display name among those listed for the model's
		/// device type. No journals gives -17, and no name match gives -16; in both cases no thread
		/// starts.
		/// </summary>
		private void DoTasksTickReadJournal(ref MirevelDeviceTask tskActive)
		{
			switch (tskActive.TaskActiveState)
			{
				case 1:
					{
						MirevelDeviceModelConstJournal l_journal = null;
						List<MirevelDeviceModelConstJournal> l_journals = MirevelDeviceModelConst.GetJournals(_currentTasksModel.Typ);
						if((l_journals == null)||(l_journals.Count < 1))
						{
							tskActive.TaskStatus = "Работа с журналом не поддерживается устройством";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = -17;
							_currentTasksModel = null;
							break;
						}

						if (tskActive.TaskTyp == TaskType.ClearJWork)
						{
							for(int i = 0; i < l_journals.Count; i++) 
							{
								if (l_journals[i].Name == "Рабочие записи")
								{
									l_journal = l_journals[i];
									break;
								}
							}
						}
						else if (tskActive.TaskTyp == TaskType.ClearJService)
						{
							for (int i = 0; i < l_journals.Count; i++)
							{
								if (l_journals[i].Name == "Сервисные записи")
								{
									l_journal = l_journals[i];
									break;
								}
							}
						}
						else if (tskActive.TaskTyp == TaskType.ClearJTelem)
						{
							for (int i = 0; i < l_journals.Count; i++)
							{
								if (l_journals[i].Name == "Телеметрия")
								{
									l_journal = l_journals[i];
									break;
								}
							}
						}
						else if (tskActive.TaskTyp == TaskType.ClearJCoord)
						{
							for (int i = 0; i < l_journals.Count; i++)
							{
								if (l_journals[i].Name == "Координаты")
								{
									l_journal = l_journals[i];
									break;
								}
							}
						}
						if (l_journal == null)
						{
							tskActive.TaskStatus = "Работа с данным типом журнала не поддерживается устройством";
							tskActive.TaskActiveState = 0;
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
							tskActive.TaskError = -16;
							_currentTasksModel = null;
							break;
						}

						if (_windowTaskReadJournal == null)
						{
							// The operation is set only when the window is created. On reuse, only
							// the model and journal are replaced before the thread starts.
							_windowTaskReadJournal = new WindowReadJournal(0, JournalBaseOperation.Delete, _currentTasksModel, l_journal);
						}
						_windowTaskReadJournal.Model = _currentTasksModel;
						_windowTaskReadJournal.Journal = l_journal;
						_windowTaskReadJournal.StartThread();

						tskActive.TaskActiveState = 2;
						break;
					}

				case 2:
					{
						if (_windowTaskReadJournal.ThreadBase == null)
						{
							// Success is again judged by AllComplete; a worker that ends
							// incomplete gives -14 with its status and result text.
							if (_windowTaskReadJournal.AllComplete)
							{
								tskActive.TaskActiveState = 3;
							}
							else
							{
								tskActive.TaskStatus = _windowTaskReadJournal.Status;
								if (_windowTaskReadJournal.Result.Length > 0)
								{
									tskActive.TaskStatus += @"; " + _windowTaskReadJournal.Result;
								}
								tskActive.TaskActiveState = 0;
								tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
								tskActive.TaskError = -14;
								_currentTasksModel = null;
							}
						}
						else
						{
							if (_windowTaskReadJournal.Progress > 0)
							{
								tskActive.TaskStatus = _windowTaskReadJournal.Status + @", выполнено " + ((int)_windowTaskReadJournal.Progress).ToString() + @"%";
							}
							else
							{
								tskActive.TaskStatus = _windowTaskReadJournal.Status;
							}
							if (_windowTaskReadJournal.Result.Length > 0)
							{
								tskActive.TaskStatus += @"; " + _windowTaskReadJournal.Result;
							}
							tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
						}
						break;
					}

				case 0:
					{
						break;
					}

				default:
					{

						// Reached on the tick after state 3, which marks the clear as done with
						// code 1 and frees the scheduler.
						tskActive.TaskStatus = "ОК";
						tskActive.TaskActiveState = 0;
						tskActive.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
						tskActive.TaskError = 1;
						_currentTasksModel = null;

						break;
					}
			}
		}


		/// <summary>
		/// Adds count devices with serials from Rand.Get(300000), saving each one. A duplicate
		/// serial makes Add return null, so it is not counted and the loop tries again. A count of
		/// zero or less adds nothing.
		/// </summary>
		public void TestCreateDevices(MirevelDeviceTyp typ, int count)
		{
			while (count > 0)
			{
				uint serial = Rand.Get(300000);
				if (Add(typ, serial, true, false) != null)
				{
					count--;
				}
			}
		}
	}

	/// <summary>
	/// A connection reported for a serial that has no model, with its online state. It waits in one
	/// of the manager's pending lists until UpdateAttached moves it onto a model, and Delete puts
	/// it back.
	/// </summary>
	public class MirevelDeviceNotInList
	{
		public MirevelDeviceConnect Connect { get; set; }
		public uint Serial { get; set; }
		public MirevelOnline Online { get; set; }
		public MirevelDeviceNotInList(MirevelDeviceConnect connect, uint serial, MirevelOnline online)
		{
			Connect = connect;
			Serial = serial;
			Online = online;
		}
	}
}
