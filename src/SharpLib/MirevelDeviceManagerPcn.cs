using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Threading;
using System.Collections.Generic;
using System.IO;


namespace SharpLib
	{
///////////////////////////////////////////////////////////////////////////////////
//
//
//
//
// Диспетчер соединений c ПЦН
//
//
//
//
//
///////////////////////////////////////////////////////////////////////////////////

	public class MirevelDeviceManagerPcn : ModuleBase
		{
// Время опроса ПЦН
		const int TIME_PCN_QUERY		= 5000;
		/// <summary>
		/// Shorter retry interval used when the connection lock is busy, so the poll is retried
		/// after about one second instead of five. The same value is also the offset subtracted
		/// from raw device type codes in PcnDataProcess.
		/// </summary>
		const int TIME_PCN_QUERY_SHORT	= 1000;
		/// <summary>
		/// Wake-up period of the worker loop. Each pass lowers the query countdown by this amount,
		/// so 5000 / 100 gives about 50 passes between regular queries.
		/// </summary>
		const int TIME_THREAD_POLL		= 100;
		// Поток работы с устройством
		private volatile int			_run;
		/// <summary>
		/// Used by StopThread to wake the worker from its wait at once instead of letting it sleep
		/// out the poll period.
		/// </summary>
		private AutoResetEvent			_event;
		private Thread					_thread;

// Ошибка соединения
		string _strErr;
		public  string ConnectError	{ get { return _strErr; } }
// Успешно
		string _strOk;
		public  string ConnectOk	{ get { return _strOk; } }

// Время до очередного опроса ПЦН
		int _countTimePcnQuery;

		/// <summary>
		/// Raised on the UI dispatcher thread for each panel whose online state changes or that is
		/// lost.
		/// </summary>
		public event MirevelDeviceManagerPcnHandler	Callback;

// Подключение к ПЦН
		MirevelDeviceConnect	_pcnConnect;
		/// <summary>
		/// Returns the live list. The worker thread adds to and removes from it during a poll, so
		/// callers must not hold on to it while iterating.
		/// </summary>
		public List<MirevelPcnDevices> PcnDevices
			{
			get { return _listDevices; }
			}
		public bool IsConnected
			{
			// True only after a successful DoPcnConnect and until disconnect; the underlying
			// connection may also drop on its own.
			get {	return _pcnConnect != null  &&  _pcnConnect.IsConnected;	}
			}
		bool	_isSibir;

// Параметры подключения к ПЦН
		string	_pcnAddr;
		int		_pcnPort;
		string	_pcnUser;
		string	_pcnPass;

// Объекты конфигурации ПЦН
		DataTable							_serverTableItems;

// Сохранение в client-server режиме
		List<MS_GroupData>		_listGroupData		= new List<MS_GroupData>(); 
		List<MS_ObjectData>		_listObjectData		= new List<MS_ObjectData>(); 
		List<MS_DeviceData>		_listDeviceData		= new List<MS_DeviceData>(); 

// Сохранение в server-server режиме
		List<MD_ObjectData>		_listObjectDataMD	= new List<MD_ObjectData>(); 

// ПЦН: список прибальных приборов
		List<MirevelPcnDevices>	_listDevices;

		string		_dllPath;
		int			_cliTyp;
		bool		_oneTimeLog;


// Зависание ПЦН устройства
public bool IsRefreshPcnState;


// Конструктор
		public MirevelDeviceManagerPcn(bool isSibir) : base( ModuleTyp.DeviceConnectManagerPcn, "ManPcn")
			{
			// The flag is passed to every MirevelDeviceConnect this manager creates.
			_isSibir			= isSibir;
			_listDevices		= new List<MirevelPcnDevices>();

			_strErr				= "";
			_strOk				= "";

			_countTimePcnQuery	= 0;

			// -1 means no worker thread is running, 1 means it is running, and 0 asks it to stop.
			// StopThread relies on the -1 state.
			_run				= -1;		// не запущен

			_event				= new AutoResetEvent(false);

			_serverTableItems	= null;

			// Подключение к ПЦН
			_pcnConnect			= null;
			_dllPath			= "";
			// -1 is the initial value until DoPcnConnect supplies a client type.
			_cliTyp				= -1;
			// While true, parsing errors and the device dump are traced. The flag is cleared after
			// the first complete client-library pass so that polls every 5 s do not flood the log.
			_oneTimeLog			= true;
			}



///////////////////////////////////////////////////////////////////////////////////
// ConnectByServerClientLibAutodetection()
//
// Перебирает все возможные подключения для определения подходящего
//
///////////////////////////////////////////////////////////////////////////////////
private bool
ConnectByServerClientLibAutodetection(ref string dllPath)
{
// Определяем папку, где лежат службы работы с модулем MS_ServerClientLib
string dirName = Program.DirName;

	// Проверяем, что папка существует
	if (Directory.Exists(dirName) == false)
		{
		_strErr = "Не найдена папка модуля связи: " + dirName;
		return false;
		}

	// Получаем все подходящие файлы модуля MS_ServerClientLib
	string[] mscLibFiles =
		Directory.GetFiles(dirName, "MS_ServerClientLib*.dll");

	// Проверяем, что есть хоть один файл
	if (mscLibFiles.Length == 0)
		{
		_strErr = 
			"Не найдено ни одного файла MS_ServerClientLib*.dll в папке: "
			+ dirName;
		return false;
		}

// Создаем подключение
_pcnConnect = new MirevelDeviceConnect(_isSibir, _pcnAddr, _pcnPort, _pcnUser, _pcnPass,
	_dllPath, _cliTyp);
// The connection is built with an empty _dllPath, so the protocol object is expected to be the
// client-library kind whose DllPath is reassigned for each candidate.
ProtoMscLib prot = _pcnConnect.Prot as ProtoMscLib;

// Перебираем все файлы
string dllPathErr	= "";
// Tries each candidate in the order the directory lists them, keeps the first one that connects,
// and collects the errors from all the others.
foreach (string currFile in mscLibFiles)
	{
	// Пытаемся подключиться этим файлом к серверу Мираж Драйв
	prot.DllPath = currFile;
	if (_pcnConnect.Connect(MirevelDeviceTyp.Unknow, 0, null))
		{
		// Получилось соединиться - запоминаем этот файл
		_dllPath = currFile;
		// Reports the working library back to the caller so that later connects can skip
		// autodetection.
		dllPath  = currFile;
		break;
		}

	// Не получилось соединиться - продолжить перебор
	dllPathErr += "\n" + Path.GetFileName(currFile) + " : " 
		+ _pcnConnect.LastError.Message;
	}

// Проверяем, что подключиться так и не вышло
if (_dllPath == "")
	{
	// Each failed file contributes its own line in the form "name : message".
	_strErr		= dllPathErr + "\nПроверьте правильность всех параметров подключения";
	_pcnConnect	= null;
	return false;
	}

	// The connection object stays open and is reused by the caller for the data query.
	return true;
}



///////////////////////////////////////////////////////////////////////////////////
//
//
//
// Подключение к ПЦН
//
//
//
//
///////////////////////////////////////////////////////////////////////////////////
public bool DoPcnConnect(string pcnAddr, int pcnPort, string pcnUser, string pcnPass,
	ref string dllPath, bool isDllUsed, int cliTyp)
	{
	// Проверяем, что ПЦН не был подключен
	if (_pcnConnect != null)
		return true;

	// Запоминаем параметры подключения
	_pcnAddr	= pcnAddr;
	// The credentials are kept so that autodetection and reconnects can rebuild the connection.
	_pcnPort	= pcnPort;
	_pcnUser	= pcnUser;
	_pcnPass	= pcnPass;
	_dllPath	= dllPath;
	_cliTyp		= cliTyp;

	// Both messages are reset so the UI shows only the outcome of this attempt.
	_strErr		= "";
	_strOk		= "";

// Проверяем - использовать ли переданный модуль сеанса связи с сервером Мираж Драйв?
if (isDllUsed)
	{
	// Проверяем, что задан путь к модулю сеанса связи с сервером Мираж Драйв
	if (_dllPath == null)
		{
		_strErr		= "Ошибка пути файла MS_ServerClientLib.dll";
		return false;
		}



	// Проверяем, что путь к модулю - пустой
	if (_dllPath == "")
		{
		// An empty path means that every MS_ServerClientLib*.dll next to the program is tried.
		if (!ConnectByServerClientLibAutodetection(ref dllPath))
			return false;
		}
	else
		{
		// Создаем подключение
		_pcnConnect = new MirevelDeviceConnect(_isSibir, _pcnAddr, _pcnPort, _pcnUser, _pcnPass,
			_dllPath, _cliTyp);
		// Пытаемся подключиться
		if (!_pcnConnect.Connect(MirevelDeviceTyp.Unknow, 0, null))
			{
			// A version mismatch in the library message is replaced with advice to clear the
			// module field, which turns on autodetection.
			_strErr = _pcnConnect.LastError.Message;
			// Попробуем уточнить причину ошибки
			if (_strErr == "Версия сервера отличается от версии клиента.\r\nНеобходимо обновить приложение клиента")
				_strErr = "Версия модуля связи отличается от версии сервера. Необходимо заменить модуль связи. " +
					"Очистите поле ввода 'Модуль связи' для автоопределения";

			// The field is nulled so that a later DoPcnConnect does not return early as if it were
			// already connected.
			_pcnConnect	= null;
			return false;
			}
		}
	}
else
	{
	// У нас в режиме TCP, поэтому пытаемся подключиться
	_pcnConnect = new MirevelDeviceConnect(_isSibir, _pcnAddr, _pcnPort, _pcnUser, _pcnPass);
	// Plain TCP is tried first.
	if (!_pcnConnect.Connect(MirevelDeviceTyp.Unknow, 0, null))
		{
		// This exact reply is treated as a sign that the server expects the client library, so
		// autodetection is attempted. Any other error fails the connect.
		bool res = false;
		if (_pcnConnect.LastError.Message == "Неверный формат запроса")
			{
			res = ConnectByServerClientLibAutodetection(ref dllPath);
			}
		else
			_strErr = _pcnConnect.LastError.Message;

		if (res == false)
			{
			_pcnConnect	= null;
			return false;
			}
		}
	}

// Получаем список устройств
if (!PcnGetDataFromServer())
	{
	// The connection is opened but the data query failed, so it is closed before being dropped.
	_pcnConnect.Disconnect(false);
	_pcnConnect = null;
	return false;
	}

// Обрабатываем полученные данные
PcnDataProcess();

// Формируем сообщение об установке соединения
ProtoMscLib protMsc = _pcnConnect.Prot as ProtoMscLib;
// Exactly one of the two protocol types is expected here. If it is neither, the connect is rolled
// back.
ProtoMjgs	protMjgs = _pcnConnect.Prot as ProtoMjgs;
if (protMsc != null)
	_strOk = "Подключен к ПЦН [ID:" + protMsc.PcnId + "]";
else
if (protMjgs != null)
	_strOk = "Подключен к серверу Мираж Драйв версии " + protMjgs.PcnVersionString
		+ " [ID:" + protMjgs.PcnId + "]";
else
	{
	_strErr = "Внутренняя ошибка протокола";
	_pcnConnect.Disconnect(false);
	_pcnConnect = null;
	return false;
	}

// Создаем поток-обработчик
_thread = new Thread(WorkThread);
// The name appears in the StopThread timeout message.
_thread.Name = "SharpLib.ConnectManagerPcn";
// Запускаем созданный поток
_thread.Start();

	// From here on, the worker thread owns polling. It is stopped only through DoPcnDisconnect.
	return true;
	}


////////////////////////////////////////////////////////////////////////////////////
// DoPcnDisconnect()
//
// Отключается от ПЦН
//
////////////////////////////////////////////////////////////////////////////////////
	public void DoPcnDisconnect()
		{
		// Stops the thread before tearing down the connection, so the worker does not poll a
		// connection that is being closed.
		if (_pcnConnect != null)
			{
			// Останавливаем поток
			StopThread();
			// Отключаемся от ПЦН
			PcnConnectStop();
			// Обнуляем указатель на подключение
			_pcnConnect = null;
			}
		}

// Остановка подключения к ПЦН
	void PcnConnectStop()
		{
		// Отправляем всем равно ошибку
		foreach(MirevelPcnDevices pcnDev in _listDevices)
			RaiseEventCallback(MirevelOnline.Offline, _pcnConnect, pcnDev.Serial);

		// Освобождаем ПЦН
		if (_pcnConnect != null  &&  _pcnConnect.IsConnected)
			_pcnConnect.Disconnect(false);

		// Чистим списки
		_listDevices.Clear();
		// The device list is emptied after the Offline events, so the UI sees every known panel go
		// offline before it is forgotten.
		_serverTableItems		= null;
		}


////////////////////////////////////////////////////////////////////////////////////
// PcnGetDataFromServer()
//
// 
//
////////////////////////////////////////////////////////////////////////////////////
private bool PcnGetDataFromServer()
	{
	// Очищаем признак ошибки
	_strErr = "";

// Есть доступ к серверной базе данных?
ProtoMscLib protMsc = _pcnConnect.Prot as ProtoMscLib;
// In client-library mode there is nothing to prefetch. Success simply means the library session is
// alive, and the device data is read later in PcnDataProcess.
if (protMsc != null)
	return protMsc.MscIsConnected();

	// Запрашиваем данные от сервера
	if (!ThrPcnRpc_GetObjectListMD())
		_strErr = "Ошибка запроса списка объектов";

	// Проверяем что не было ошибки запроса
	if (_strErr != "")
		return false;

	// Only the MD object list is fetched here. The group, object and device list queries are not
	// called from this path.
	return true;
	}


////////////////////////////////////////////////////////////////////////////////////
// PcnDataProcess()
//
// 
//
////////////////////////////////////////////////////////////////////////////////////
private void PcnDataProcess()
	{
	// All flags are cleared first, so that after the pass, Found == false marks a panel the server
	// no longer reports, and OnlineChanged marks a panel that needs an event.
	foreach(MirevelPcnDevices pcnDev in _listDevices)
		{
		pcnDev.Found = false;
		pcnDev.OnlineChanged = false;
		}



// Есть доступ к серверной базе данных?
ProtoMscLib protMsc = _pcnConnect.Prot as ProtoMscLib;
if (protMsc != null)
	{
// Получаем все идентификаторы устройств
bool res = true;
// The reply holds packed device ids, 4 bytes each in little-endian order. For example, 12 bytes
// gives 3 ids.
byte[] devIds = null;
if (res)
	{
	// The request carries an empty input buffer.
	List<Byte> indata  = new List<Byte>();
	res = protMsc.MscIoCtrl_GetBytes(
		1, indata.ToArray(),
		out devIds, true);
	// Errors are logged only on the first pass; after that they are silently skipped.
	if (!res  &&  _oneTimeLog)
		trace_ERROR("Ошибка определения подключения ПЦН устройств (2): "
			+ protMsc.LastError.Message);
	}

// Проверка длины массива идентификаторов
if (res  &&  (devIds.Length %4) != 0)
	{
	// A length that is not a multiple of 4 cannot be split into ids, so the whole batch is
	// dropped. Known panels are then reported lost in the update below.
	res = false;
	if (_oneTimeLog)
		trace_ERROR("Ошибка определения подключения ПЦН устройств (3)");
	}

// Преобразуем в список идентификаторов
List<uint>	listDevId		= new List<uint>();
if (res)
	{
	// The ids are read sequentially; each GetByte32 call advances through the buffer.
	ByteList	inbuf		= new ByteList(devIds);
	for(int i=0; i<devIds.Length/4; i++)
		listDevId.Add( inbuf.GetByte32(Endianess.Little) );

	if (_oneTimeLog)
		trace_NOTIFY("От сервера принято " + listDevId.Count
			+ " идентификаторов устройств, всего данных " + devIds.Length + " байт");

// Перебираем все полученные идентификаторы
int deviceNum	= 1;
foreach(uint currDevId in listDevId)
	{
	// The sum of the Timer.2 to Timer.4 settings. If it is zero, the panel is reported as Exist
	// and never as Online.
	int timerVal = 0;
	MirevelOnline online = MirevelOnline.Exist;

	// Получаем прибор по его идентификатору
	string outxml;
	// The same 4-byte little-endian id serves as input for both the device and the object queries.
	ByteList buf_in = new ByteList();
	buf_in.AddByte32(currDevId, Endianess.Little);
	res = protMsc.MscIoCtrl_GetString(
		5, buf_in.ToBuffer(),
		out outxml);
	// Проверяем ошибку чтения свойств прибора по его идентификатору
	if (!res)
		{
		if (_oneTimeLog)
			trace_ERROR("CLIENT_LIB_IOCTRL_GET_DEVICE_BY_ID завершено с ошибкой для deviceId="
				+ currDevId);
		// A device that fails to read is skipped. It is not marked Found, so an already known
		// panel with that serial is reported Offline and removed.
		continue;
		}

	// Проверяем пустоту длины пакета
	if (outxml.Length <= 0)
		{
		if (_oneTimeLog)
			trace_ERROR("CLIENT_LIB_IOCTRL_GET_DEVICE_BY_ID завершено с неправильной длиной xml="
				+ outxml.Length + " для deviceId=" + currDevId);
		continue;
		}

	// Читаем уникальный номер
	int charsProcessed = 0;
	// charsProcessed carries the search position forward, so Type is searched after Number unless
	// the position is reset.
	string strSerial = outxml.GetBetween("<var name=\"Number\">", "</var>", ref charsProcessed);
	// Проверяем на ошибку
	if (strSerial == null)
		{
		if (_oneTimeLog)
			trace_ERROR("Ошибка выделения серийного номера устройства из xml: "
				+ outxml + " для deviceId=" + currDevId);
		continue;
		}

	// Получаем серийный номер
	uint serial = strSerial.ToUInt32Ex(10);
	// Zero is treated as a conversion failure, so serial 0 can never be registered.
	if (serial == 0)
		{
		if (_oneTimeLog)
			trace_ERROR("Ошибка преобразования в целое число серийного номера устройства из xml: "
				+ outxml + " для deviceId=" + currDevId);
		continue;
		}

	// Читаем тип устройства
	if (serial == 900926)
		charsProcessed = 0;
	// For serial 900926 the search restarts from the beginning of the xml instead of continuing
	// after Number.
	string strDevTyp = outxml.GetBetween("<var name=\"Type\">", "</var>", ref charsProcessed);
	// Проверяем на ошибку
	if (strDevTyp == null)
		{
		if (_oneTimeLog)
			trace_ERROR("Ошибка выделения типа устройства из xml: "
				+ outxml + " для deviceId=" + currDevId);
		continue;
		}

	// Получаем тип устройства
	int devTyp = strDevTyp.ToIntEx(10);
	// Four codes are remapped explicitly. Any other code outside 1001..1255 becomes 0, and codes
	// inside that range lose the 1000 offset; for example, 1046 becomes 46.
	if (devTyp == 8)
		devTyp = 46;
	else if (devTyp == 9)
		devTyp = 51;
	else if (devTyp == 66638)
		devTyp = 65638;
	else if (devTyp == 132174)
		devTyp = 131174;
	else if (devTyp <= TIME_PCN_QUERY_SHORT  ||  devTyp >= 1256)
		devTyp = 0;
	else
		devTyp -= TIME_PCN_QUERY_SHORT;

	// Получаем объект c заданным deviceId
	string outxmlObj;
	res = protMsc.MscIoCtrl_GetString(
		4, buf_in.ToBuffer(),
		out outxmlObj);
	// Проверяем ошибку чтения свойств объекта по его идентификатору
	if (!res)
		{
		if (_oneTimeLog)
			trace_ERROR("CLIENT_LIB_IOCTRL_GET_OBJECT_BY_DEVICE завершено с ошибкой для deviceId="
				+ currDevId + ", SN=" + serial);
		continue;
		}

	// Проверяем пустоту длины пакета
	if (outxmlObj.Length <= 0)
		{
		if (_oneTimeLog)
			trace_ERROR("CLIENT_LIB_IOCTRL_GET_OBJECT_BY_DEVICE завершено с неправильной длиной xml="
				+ outxmlObj.Length + " для deviceId=" + currDevId + ", SN=" + serial);
		continue;
		}

	// Получаем секцию Settings
	charsProcessed			= 0;
	// The search restarts at 0 because this is a different xml document.
	string strObjSettings	= outxmlObj.GetBetween("<var name=\"Settings\">", "</var>", ref charsProcessed);
	// Проверяем на ошибку
	if (strObjSettings == null)
		{
		if (_oneTimeLog)
			trace_ERROR("Ошибка получения свойств объекта из xml: "
				+ outxmlObj + " для deviceId=" + currDevId + ", SN=" + serial);
		continue;
		}

	// Перебираем все параметры объекта
	foreach(string currLine in strObjSettings.SplitEx("&#x0D;&#x0A;"))
		{
		string[] parts = currLine.SplitEx("=");
		if (parts.Length == 2)
			{
			if (parts[0] == "Timer." + 2.ToString())
				timerVal += (int)parts[1].ToUInt32Ex(10);
			if (parts[0] == "Timer." + 3.ToString())
				timerVal += (int)parts[1].ToUInt32Ex(10);
			if (parts[0] == "Timer." + 4.ToString())
				timerVal += (int)parts[1].ToUInt32Ex(10);
			}
		}

	// Проверяем таймеры связи
	if (timerVal > 0)
		{
		// Читаем состояния объекта
		charsProcessed		= 0;
		// The search restarts from the beginning of the object xml because State may come before
		// Settings.
		string strObjState	= outxmlObj.GetBetween("<var name=\"State\">", "</var>", ref charsProcessed);
		// Проверяем на ошибку
		if (strObjState == null)
			{
			if (_oneTimeLog)
				trace_ERROR("Ошибка получения состояния объекта из xml: "
					+ outxmlObj + " для deviceId=" + currDevId + ", SN=" + serial);
			continue;
			}

		// Получаем состояния
		uint objState = strObjState.ToUInt32Ex(10);
		// The panel counts as online if any of bits 24 to 26 is set. For example, a State of
		// 0x01000000 gives Online.
		if ((objState & 0x07000000) != 0)
			online = MirevelOnline.Online;
		}

	if (_oneTimeLog)
		trace_NOTIFY( deviceNum.ToString("D5") + ", SN=" + serial + ", Online=" +
			online );

	// Проверяем, что прибор уже был зарегистрирован на ПЦН
	bool newDevice = true;
	// A linear search by serial, so each pass costs O(n²) over the panels. Duplicate serials from
	// the server update the same entry.
	foreach(MirevelPcnDevices pcnDev in _listDevices)
		{
		if (pcnDev.Serial == serial)
			{
			newDevice = false;
			// Отмечаем, что такой serial был найден
			pcnDev.Found = true;

			// Проверяем, что не изменился тип Online
			if (pcnDev.Online != online)
				{
				// Only real changes are flagged, so the UI is not notified every 5 s for a panel
				// whose state is unchanged.
				pcnDev.Online = online;
				// Отмечаем, что online изменился
				pcnDev.OnlineChanged = true;
				}

			// Обновляем тип устройства
			pcnDev.DevTyp = (MirevelDeviceTyp) devTyp;

			// The type is refreshed on every pass, even when the online state is unchanged.
			break;
			}
		}
	// Проверяем - не был ли найден serial в массиве
	if (newDevice)
		/*						Новое устройство						*/
		_listDevices.Add(
			new MirevelPcnDevices(serial, online, (MirevelDeviceTyp) devTyp) );

	// This number is used only for the trace output and counts only devices that were parsed.
	deviceNum ++;
	}

// Сбрасываем разовые сообщения
_oneTimeLog = false;
	}

	} // КОНЕЦ БЛОКА: протокол MscLib.dll
else
//////////////////////////////////////////////////////////////////////////
// ПРОТОКОЛ ПЦН: 
	{


// Проверяем всех полученных устройств
foreach(MD_ObjectData objData in _listObjectDataMD)
	{
	// Проверяем наличие объекта
	MirevelOnline online = MirevelOnline.Exist;
	// Устанавливаем OnLine для прибора
	if ((objData._nDynamicState & 1) != 0)
		online = MirevelOnline.Online;

	// Проверяем, что прибор уже был зарегистрирован на ПЦН
	bool newDevice = true;
	// In MD mode, panels are matched by _nDeviceNumber, and bit 0 of _nDynamicState decides
	// Online.
	foreach(MirevelPcnDevices pcnDev in _listDevices)
		{
		if (pcnDev.Serial == objData._nDeviceNumber)
			{
			newDevice = false;
			// Отмечаем, что такой serial был найден
			pcnDev.Found = true;

			// Проверяем, что не изменился тип Online
			if (pcnDev.Online != online)
				{
				// Обновляем тип Online
				pcnDev.Online = online;
				// Отмечаем, что online изменился
				pcnDev.OnlineChanged = true;
				}

			break;
			}
		}
	// Проверяем - не был ли найден serial в массиве
	if (newDevice)
		/*						Новое устройство						*/
		{
		// The type is unknown here because the MD object list does not provide it.
		_listDevices.Add(
			new MirevelPcnDevices((uint) objData._nDeviceNumber, online, MirevelDeviceTyp.Unknow) );
		}

	} // for( all objects )

	} // КОНЕЦ БЛОКА: протокол ПЦН
	




/////////////////////////////////////////////////////////////////////////
// ОБНОВЛЕНИЕ БАЗЫ

// Создаем список серийных номеров приборов, со снятыми подключениями
List<MirevelPcnDevices> listDevDel = new List<MirevelPcnDevices>();
// Проверяем - все ли устройства активны?
foreach(MirevelPcnDevices pcnDev in _listDevices)
	{
	// Проверяем, что серийник не вновь найденный
	if (pcnDev.Found)
		{
		// Проверяем, что OnLine-состояние изменилось
		if (pcnDev.OnlineChanged)
			RaiseEventCallback(pcnDev.Online, _pcnConnect, pcnDev.Serial);
		}
	else
		/*							Потерянное устройство						*/
		{
		/////////////////////////////////////////////////////////////////////////
		// ID устройства потерялся от ПЦН
		// Отправляем уведомление о потере устройства ПЦН
		RaiseEventCallback(MirevelOnline.Offline, _pcnConnect, pcnDev.Serial);

		// Добавляем его в список для удаления
		listDevDel.Add(pcnDev);
		}
	}

// Теперь удаляем из списка устройств все снятые
foreach(MirevelPcnDevices pcnDev in listDevDel)
	{
	// Removal happens after the loop because removing from a List while iterating it with foreach
	// throws.
	_listDevices.Remove(pcnDev);
	}

	}


////////////////////////////////////////////////////////////////////////////////////
//
// Отправляет событие подтверждения наличия ПЦН устройства 
//
////////////////////////////////////////////////////////////////////////////////////
void RaiseEventCallback(MirevelOnline online, object data, uint serial)
	{
	// Проверяем наличие подписавшегося на событие
	if (Callback != null)
		Application.Current.Dispatcher.Invoke( new Action( () => Callback(this, online, data, serial) ));
	}



///////////////////////////////////////////////////////////////////////////////////
// QueryNow()
//
// Сразу проводит повторный опрос ПЦН
//
///////////////////////////////////////////////////////////////////////////////////
	public void QueryNow()
		{
		// Запрашиваем сразу
		_countTimePcnQuery = 0;
		}


///////////////////////////////////////////////////////////////////////////////////
// WorkThread()
//
// Поток работы с устройством (ПЦН, контроллер, Ethernet и т.п.)
//
///////////////////////////////////////////////////////////////////////////////////

	void WorkThread()
		{
		// Запускаем поток
		_run					= 1;
		// Zero makes the first pass query at once.
		_countTimePcnQuery		= 0;

		// Цикл работы с ПЦН
		while (_run > 0)
			{
			// Ждем сигнала от обработчика
			_event.WaitOne(TIME_THREAD_POLL);

			// The countdown is reduced by the poll period even when the event woke the thread
			// early, so it only approximates real time.
			_countTimePcnQuery -= TIME_THREAD_POLL;
			if (_countTimePcnQuery <= 0)
				{
				// Время опросить ПЦН
				_countTimePcnQuery = TIME_PCN_QUERY;

				// Обращае к ПЦН - лочим прием данных на сервере из потока приема
				MirevelDeviceConnect pcn = _pcnConnect;
				// The reference is copied locally because DoPcnDisconnect can set the field to
				// null during the pass.
				if (pcn != null)
					{
					// TryEnter instead of Enter, so that the receive thread holding the lock is
					// never blocked. If the lock is busy, the query is retried in about 1 s.
					if (System.Threading.Monitor.TryEnter(pcn.Lock))
						{
						// Reconnects a dropped link. On success it forces a data refresh. On
						// failure it reports all panels Offline and clears the list.
						try
							{

						// Проверяем состояние подключения
						if (!pcn.IsConnected)
							{
							// Не было подключение к ПЦН - пытаемся подключиться
							if (!pcn.Connect(MirevelDeviceTyp.Unknow, 0, null))
								{
								// Отключаемся от ПЦН
								PcnConnectStop();
								}
							else
								// Обновляем состояние ПЦН
								IsRefreshPcnState = true;
							} // if() - попытка подключения


						// Проверяем подключение и запрос перезагрузки состояния подключения
						if (pcn.IsConnected  &&  IsRefreshPcnState)
							{
							// Читаем данные от ПЦН
							if (!PcnGetDataFromServer())
								// Отключаемся от ПЦН
								PcnConnectStop();
							else
								// Обрабатываем полученные данные
								PcnDataProcess();

							// Polls happen only when something sets IsRefreshPcnState. The 5 s
							// timer by itself only checks the link.
							IsRefreshPcnState = false;
							} // if() - обновление списка 


							}
						finally
							{
							// Released in finally so that an exception cannot leave the receive
							// thread blocked forever.
							System.Threading.Monitor.Exit(pcn.Lock);
							}
						}
					else
						_countTimePcnQuery = TIME_PCN_QUERY_SHORT;
					} // if() - лочим прием данных ПЦН

				} // if() - время опроса ПЦН
			} // while() - главный цикл потока

		// Signals StopThread that the loop has exited.
		_run = -1;
		}


///////////////////////////////////////////////////////////////////////////////////
// StopThread()
//
// Останавливает поток работы с ПЦН
//
///////////////////////////////////////////////////////////////////////////////////
	void StopThread()
		{
		// Проверяем, что поток не был остановлен
		if (_run == -1)
			return;

		// Флажок выхода из цикла работы
		_run = 0;
		// Wakes the worker from WaitOne so that it sees _run == 0 without waiting out the poll
		// period.
		_event.Set();

		// Ждем завершения
		int total	= 30;
		// Waits up to 30 × 100 ms, about 3 s, before forcing the thread to stop.
		int count	= 0;
		for(; count<total; count++)
			{
			// Ждем окончания работы потока
			Thread.Sleep(TIME_THREAD_POLL);

			// Проверка завершения
			if (_run == -1)
				break;
			}

		// Проверка истечения таймаута
		if (count >= total)
			{
			// Останавливаем поток
			_thread.Abort();
			// Abort does not run the line that sets _run = -1, so the state is reset here to allow
			// a later restart.
			_event.Reset();
			_run = -1;

			trace_ERROR("Истек период ожидания завершения потока "
				+ _thread.Name);
			}
		}


///////////////////////////////////////////////////////////////////////////////////
// ThrPcnRpc_GetGroupList()
//
// Запрашивает список групп объектов от ПЦН
//
///////////////////////////////////////////////////////////////////////////////////
bool ThrPcnRpc_GetGroupList()
	{
	// Очищаем список групп 
	_listGroupData.Clear();

	// Запрашиваем данные от ПЦН
	ProtoMjgs	prot		= _pcnConnect.Prot as ProtoMjgs;
	// The unencrypted data is parsed first. The partially decrypted copy is tried only if that
	// fails and the copy is non-empty.
	MjgsPacket	packetIn	= prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_GROUP_LIST, null, 0, 0);

	// Проверяем ошибку чтения
	if (packetIn == null)
		return false;

// Разбираем полученные данные
	// Пробуем осуществить разбор без шифрования
	bool isDecode = false;
	if (!isDecode)
		isDecode = GroupListTryParse(packetIn._pData, prot.PcnVersion);
	// Пробуем осуществить разбор с шифрованием
	if (packetIn._pDataPartiallyDecrypted.Length != 0  &&  !isDecode)
		isDecode = GroupListTryParse(packetIn._pDataPartiallyDecrypted, prot.PcnVersion);

	// Сюда доходим при переборе всех вариантов разбора
	return isDecode;
	}


////////////////////////////////////////////////////////////////////////////////////
// GroupListTryParse(byte[] inBuf)
//
// Пробует разобрать данные списка групп из буфера
//
////////////////////////////////////////////////////////////////////////////////////
private bool GroupListTryParse(byte[] inBuf, uint pcnVersion)
	{
	// Очищаем список групп 
	_listGroupData.Clear();

	// Флажок корректного разбора
	bool isDecodeOk = true;

	// Разбираем устройства
	int index = 0;
	// A parse failure stops at the first bad record and reports failure, leaving whatever was
	// parsed so far in the list.
	while (index < inBuf.Length)
		{
		MS_GroupData grp = new MS_GroupData();
		if (grp.LoadBytes(inBuf, ref index, pcnVersion))
			{
			// Добавляем устройство в список
			_listGroupData.Add(grp);
			}
		else
			{
			// Проблемы разбора данных
			isDecodeOk = false;
			break;
			}
		}

	return isDecodeOk;
	}




///////////////////////////////////////////////////////////////////////////////////
// ThrPcnRpc_GetObjectList()
//
// Запрашивает список объектов от ПЦН
//
///////////////////////////////////////////////////////////////////////////////////
bool ThrPcnRpc_GetObjectList()
	{
	// Очищаем список объектов 
	_listObjectData.Clear();

	// Запрашиваем данные от ПЦН
	ProtoMjgs	prot		= _pcnConnect.Prot as ProtoMjgs;
	MjgsPacket	packetIn	= prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_OBJECT_LIST, null, 0, 0);

	// Проверяем ошибку чтения
	if (packetIn == null)
		return false;

// Разбираем полученные данные
	// Пробуем осуществить разбор без шифрования
	bool isDecode			= false;
	// Up to four layout variants are tried on each buffer. Each attempt clears the list first, so
	// only the successful variant's records remain.
	if (!isDecode)
		isDecode = ObjectListTryParse(packetIn._pData, false, false);
	if (!isDecode)
		isDecode = ObjectListTryParse(packetIn._pData, true, false);
	if (!isDecode)
		isDecode = ObjectListTryParse(packetIn._pData, false, true);
	if (!isDecode)
		isDecode = ObjectListTryParse(packetIn._pData, true, true);
	// Пробуем осуществить разбор с шифрованием
	if (packetIn._pDataPartiallyDecrypted.Length != 0)
		{
		if (!isDecode)
			isDecode = ObjectListTryParse(packetIn._pDataPartiallyDecrypted, false, false);
		if (!isDecode)
			isDecode = ObjectListTryParse(packetIn._pDataPartiallyDecrypted, true, false);
		if (!isDecode)
			isDecode = ObjectListTryParse(packetIn._pDataPartiallyDecrypted, false, true);
		if (!isDecode)
			isDecode = ObjectListTryParse(packetIn._pDataPartiallyDecrypted, true, true);
		} // if() - Пробуем осуществить разбор с шифрованием

	// Сюда доходим при переборе всех вариантов разбора
	return isDecode;
	}


////////////////////////////////////////////////////////////////////////////////////
// ObjectListTryParse()
//
// Пробует разобрать данные объектов из буфера
//
////////////////////////////////////////////////////////////////////////////////////
private bool ObjectListTryParse(byte[] inBuf, bool tryWithoutGuid, bool tryWithoutUnknown)
	{
	// Очищаем список устройств 
	_listObjectData.Clear();

	// Флажок корректного разбора
	bool isDecodeOk = true;
	
	ProtoMjgs	prot		= _pcnConnect.Prot as ProtoMjgs;
	// The buffer must consist of whole records only. Any trailing bytes make the parse fail.
	int index = 0;
	while (index < inBuf.Length)
		{
		MS_ObjectData obj = new MS_ObjectData();
		if (obj.LoadBytes(inBuf, ref index, prot.PcnVersion, tryWithoutGuid, tryWithoutUnknown))
			{
			// Добавляем устройство в список
			_listObjectData.Add(obj);
			}
		else
			{
			// Проблемы разбора данных
			isDecodeOk = false;
			break;
			}
		}

	return isDecodeOk;
	}


///////////////////////////////////////////////////////////////////////////////////
// ThrPcnRpc_GetObjectListMD()
//
// Запрашивает список объектов от ПЦН
//
///////////////////////////////////////////////////////////////////////////////////
bool ThrPcnRpc_GetObjectListMD()
	{
	// Очищаем список устройств 
	_listObjectDataMD.Clear();

// Запрашиваем данные от ПЦН
	ProtoMjgs	prot		= _pcnConnect.Prot as ProtoMjgs;
	// The client-library protocol has no MD object list, so the call fails for it.
	if (prot == null)
		return false;

	// Флажок успешного разбора
	bool isAllOk					= true;

	// Проверяем: сервер какой версии
	if (prot.PcnVersion >= 0x00020002  &&  !prot.IsBeforeVersionDecrease)
		{
		// Servers at version 0x00020002 or later, where version 2.2 corresponds to 0x00020002, use
		// query 168 with a header of two Int32 values.
		MjgsPacket	packetIn	= prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_OBJECT_STATES, null, 0, 0);

		// Проверяем ошибку чтения
		if (packetIn == null)
			return false;

		// Для извлечения данных
		int index				= 0;
		// Counts loaded objects against the header count so that reading stops exactly at the
		// declared number, even if the buffer has more data.
		int loaded				= 0;
		int dwObjectSize		= 0;
		int readSize			= 0;

		// Читаем длину объекта
		if (!MS_Base.LoadBytes_Int32(packetIn._pData, ref index, ref dwObjectSize))
			return false;
		// Читаем количество всех объектов
		if (!MS_Base.LoadBytes_Int32(packetIn._pData, ref index, ref readSize))
			return false;

		// Перебираем объекты
		while (index < packetIn._pData.Length)
			{
			// Очищаем данные
			MD_ObjectData devData = new MD_ObjectData();

			// Загружаем объект
			if (devData.LoadBytesEx(packetIn._pData, ref index))
				{
				// Добавляем объект в список
				_listObjectDataMD.Add(devData);
				// A count of 0 or less never matches, so in that case reading continues to the end
				// of the buffer.
				loaded++;
				// Проверяем - все ли объекты мы считали
				if (loaded == readSize)
					break;
				}
			else
				{
				// Загружаем объект с ошибкой - помогаем предкесения
				isAllOk = false;
				break;
				}
			} // while()
		} // if() - Работа с ПЦН >= 2.2

	else
		{
		// Older servers use query 100 with a single Int32 count header.
		MjgsPacket	packetIn	= prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_OBJECT_LIST, null, 0, 0);

		// Проверяем ошибку чтения
		if (packetIn == null)
			return false;

		// Для извлечения данных
		int index				= 0;
		int objectCount			= 0;
		int loaded				= 0;

		// Читаем количество всех объектов
		if (!MS_Base.LoadBytes_Int32(packetIn._pData, ref index, ref objectCount))
			return false;

		// Перебираем объекты
		while (index < packetIn._pData.Length) {
			// Очищаем данные
			MD_ObjectData devData = new MD_ObjectData();

			// Загружаем объект
			if (devData.LoadBytes(packetIn._pData, ref index, prot.PcnVersion, prot.IsBeforeVersionDecrease))
				{
				// Добавляем объект в список
				_listObjectDataMD.Add(devData);
				// loaded starts at 0 here and counts loaded objects.
				loaded++;
				// Проверяем - все ли объекты мы считали
				if (loaded == objectCount)
					break;
				}
			else
				{
				// Загружаем объект с ошибкой - помогаем предкесения
				isAllOk = false;
				break;
				}
			} // while()
		} // if() - Работа с ПЦН < 2.2

	// Сюда доходим при переборе всех вариантов разбора
	return isAllOk;
	}




///////////////////////////////////////////////////////////////////////////////////
// ThrPcnRpc_GetDeviceList()
//
// Запрашивает список устройств от ПЦН
//
///////////////////////////////////////////////////////////////////////////////////
bool ThrPcnRpc_GetDeviceList()
	{
	// Очищаем список устройств 
	_listDeviceData.Clear();

	// Запрашиваем данные от ПЦН
	ProtoMjgs	prot		= _pcnConnect.Prot as ProtoMjgs;
	MjgsPacket	packetIn	= prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_DEVICE_LIST, null, 0, 0);

	// Проверяем ошибку чтения
	if (packetIn == null)
		return false;

// Разбираем полученные данные
	// Пробуем осуществить разбор без шифрования
	bool isDecode = false;
	if (!isDecode)
		isDecode = DeviceListTryParse(packetIn._pData, false);
	if (!isDecode)
		isDecode = DeviceListTryParse(packetIn._pData, true);
	// Пробуем осуществить разбор с шифрованием
	if (packetIn._pDataPartiallyDecrypted.Length != 0)
		{
		if (!isDecode)
			isDecode = DeviceListTryParse(packetIn._pDataPartiallyDecrypted, false);
		if (!isDecode)
			isDecode = DeviceListTryParse(packetIn._pDataPartiallyDecrypted, true);
		} // if() - Пробуем осуществить разбор с шифрованием

	// Сюда доходим при переборе всех вариантов разбора
	return isDecode;
	}


////////////////////////////////////////////////////////////////////////////////////
// DeviceListTryParse()
//
// Пробует разобрать массив устройств из буфера
//
////////////////////////////////////////////////////////////////////////////////////
private bool DeviceListTryParse(byte[] inBuf, bool tryWithoutStrUnknown)
	{
	// Очищаем список устройств 
	_listDeviceData.Clear();

	// Флажок корректного разбора
	bool isDecodeOk = true;
	
	ProtoMjgs	prot		= _pcnConnect.Prot as ProtoMjgs;
	// Skips a 4-byte prefix before the first device record.
	int index = 4;
	while (index < inBuf.Length)
		{
		MS_DeviceData dev = new MS_DeviceData();
		if (dev.LoadBytes(inBuf, ref index, prot.PcnVersion, tryWithoutStrUnknown))
			{
			// Добавляем устройство в список
			_listDeviceData.Add(dev);
			}
		else
			{
			// Проблемы разбора данных
			isDecodeOk = false;
			break;
			}
		}

	return isDecodeOk;
	}



////////////////////////////////////////////////////////////////////////////////////
// ThrPcnBuildDataTable()
//
//
//
////////////////////////////////////////////////////////////////////////////////////
private bool ThrPcnBuildDataTable()
	{
// Создаем объект хранения
	// Формируем объект DataTable для представления получаемых данных
	_serverTableItems = new DataTable();

	// ID от БД
	System.Data.DataColumn colId = new DataColumn("row_id", System.Type.GetType("System.Int32"));
	// The table uses a fixed schema; all object and group fields are 0 or "" when no match is
	// found.
	_serverTableItems.Columns.Add(colId);

	// Формируем идентификаторы полей: ID устройства
	colId = new DataColumn("dev_id", System.Type.GetType("System.Int32"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("dev_name", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("dev_number", System.Type.GetType("System.Int32"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("dev_type", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("dev_ver", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("dev_sim1", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("dev_sim2", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	// Формируем идентификаторы полей: ID объекта охраны
	colId = new DataColumn("obj_id", System.Type.GetType("System.Int32"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("obj_name", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("obj_settings", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("obj_state", System.Type.GetType("System.Int32"));
	_serverTableItems.Columns.Add(colId);

	// Формируем идентификаторы полей: ID группы объектов охраны
	colId = new DataColumn("group_id", System.Type.GetType("System.Int32"));
	_serverTableItems.Columns.Add(colId);

	colId = new DataColumn("group_name", System.Type.GetType("System.String"));
	_serverTableItems.Columns.Add(colId);

// Перебираем все найденные устройства
int rowId = 1;
foreach(MS_DeviceData devData in _listDeviceData)
	{
	// Формируем данные для строки
	System.Data.DataRow rowTmp = _serverTableItems.NewRow();

	// row_id numbers the rows starting at 1, in device list order.
	rowTmp["row_id"				] = rowId;
	// Заполняем данные устройства
	rowTmp["dev_id"				] = devData._nID;
	rowTmp["dev_name"			] = devData._strName;
	rowTmp["dev_number"			] = devData._nNumber;
	// The integer type is stored in a String column, which DataRow converts when the value is
	// assigned.
	rowTmp["dev_type"			] = devData._nType;
	// На следующих этапах опроса заполняем версию и сим-карты устройства
	rowTmp["dev_ver"			] = "";
	rowTmp["dev_sim1"			] = "";
	rowTmp["dev_sim2"			] = "";

	// Пытаемся найти объект для устройства
	rowTmp["obj_id"				] = 0;
	rowTmp["obj_name"			] = "";
	rowTmp["obj_settings"		] = "";
	rowTmp["obj_state"			] = 0;
	rowTmp["group_id"			] = 0;
	rowTmp["group_name"			] = "";
	// The first object whose _nDeviceID matches is used; later matches are ignored.
	foreach(MS_ObjectData objData in _listObjectData)
		{
		// Проверяем: принадлежит ли объект найденному устройству
		if (objData._nDeviceID == devData._nID)
			{
			// Заполняем данные объекта охраны
			rowTmp["obj_id"			] = objData._nID;
			rowTmp["obj_name"		] = objData._strName;
			rowTmp["obj_settings"	] = objData._strSettings;
			rowTmp["obj_state"		] = objData._nState;

			// Перебираем все группы
			foreach(MS_GroupData grData in _listGroupData)
				{
				// Проверяем ID группы
				if (grData._nID == objData._nGroup)
					{
					rowTmp["group_id"	] = grData._nID;
					rowTmp["group_name"	] = grData._strName;
					break;
					}
				} // for() - по всем группам
			break;
			}
		} // for() - по всем объектам

	// Добавляем строку в таблицу
	_serverTableItems.Rows.Add(rowTmp);

	// Сохраняем счетчик строк
	rowId ++;
	} // for() - по всем устройствам


	return true;
	}

	} // class


}
