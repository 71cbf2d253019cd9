/*
 * Models one configurable device together with the child devices in Devices, keeping its settings
 * in Config blocks and saving the whole tree as an XML file named after the serial number. After
 * an XML load, ProcessAfterDeserialize restores what the XML does not carry: parent links, task
 * lists, diagnostics and block version info. The Get…Approval methods propose a free partition or
 * address for a new child. AddRazdel, AddRcd and AddOrReplaceModule then insert children into
 * Devices ordered by partition and address, and SetRs485 and SetDevices copy that list to and from
 * each device's RS485 table. GetDeviceConnect picks or builds a connection for the chosen channel
 * type and leaves a reason that GetDeviceConnectNullReason reports when it returns null.
 */
namespace SharpLib
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Xml.Serialization;

    /// <summary>
    /// Instances form a two-level tree: a root model owns Devices, and each child gets DeviceSti
    /// pointing back at the root. Lookups, validation and block sweeps go one level down Devices;
    /// only CheckDiagAfterDeserialize recurses. IComparable orders models by Serial alone.
    /// </summary>
    public class MirevelDeviceModel : ModuleNotifyBase, System.IComparable
    {
        /// <summary>
        /// ApplyTemplate compares this with the template's value and refuses the template on
        /// mismatch; the constructor sets it to 1.
        /// </summary>
        private int _structureVersion;
        private string _templateName;
        /// <summary>
        /// Records what kind of tree node a template was saved from; ApplyTemplate requires it to
        /// equal its templateTyp argument.
        /// </summary>
        private DeviceTreeItemTyp _templateTyp;
        private MirevelDeviceTyp _typ;
        private uint _serial;
        private int _addr;
        private int _razdel;
        private int _razdelSelfVariable;
        private bool _isMaster;
        private DeviceTreeStructure _treeStructure;
        /// <summary>
        /// One owner text per key slot. The parameterless constructor sizes it to
        /// DeviceBlockKeys.KEYS_COUNT, and SetDevices carries each child's array across a rebuild
        /// by matching partition and address.
        /// </summary>
        private string[] _keyOwners;
        private string _objName;
        private string _telNum;
        private DeviceReleGroup _releGroup;
        private DeviceReleGroup _releGroup2;
        private string _title;
        private MirevelDeviceConfig _config;
        private MirevelDeviceDiag _diag;
        /// <summary>
        /// Back link from a child to the root model that owns it. It is XmlIgnore'd, so AddRazdel,
        /// AddRcd, AddOrReplaceModule and ProcessAfterDeserialize each set it on the children they
        /// touch.
        /// </summary>
        private MirevelDeviceModel _deviceSti;
        /// <summary>
        /// Child models of the root. The parameterless constructor leaves it null, so it comes
        /// either from the XML or from the typed constructor, which creates an empty list.
        /// </summary>
        private System.Collections.Generic.List<MirevelDeviceModel> _devices;
        /// <summary>
        /// Raw version text; the typed constructor stores "0.0.0", which the Version getter turns
        /// into a not-determined label.
        /// </summary>
        private string _version;
        private string _statusString;
        private string _onlineStatusString;
        private string _connectType;
        private MirevelDeviceConnect _attachedConnectPcn;
        private MirevelDeviceConnect _attachedConnectUsb;
        private MirevelDeviceConnect _attachedConnectGprsIncoming;
        private System.Collections.Generic.List<JournalLogEvent> _jrEventsList;
        private MirevelDeviceModelConstJournal _jrTyp;
        private MirevelDeviceTyp _typLastAdded;
        /// <summary>
        /// Why the last GetDeviceConnect or GetDeviceConnectXmodem call found no channel. Each of
        /// them clears it first, and GetDeviceConnectNullReason reports it for the USB, Pcn and
        /// PcnDrive channel types.
        /// </summary>
        private string _errConnectNullReason;
        private MirevelOnline _onlinePcn;
        private MirevelOnline _onlineUsb;
        /// <summary>
        /// Private monitor object behind ModelLockTry and ModelUnlock, created once per instance in
        /// the constructor.
        /// </summary>
        private object _modelLock;
        /// <summary>
        /// Persisted task list in which each position holds one task type;
        /// CheckTasksAfterDeserialize pads it to eight entries and fixes each entry's type to its
        /// position.
        /// </summary>
        private ObservableCollection<MirevelDeviceTask> _taskColl;
        /// <summary>
        /// Display subset of _taskColl, rebuilt by CheckTasksAfterDeserialize. It holds the same
        /// task objects in the order shown to the user, and their TaskIndex numbers follow this
        /// order.
        /// </summary>
        private ObservableCollection<MirevelDeviceTask> _taskCollOrdered;
        /// <summary>
        /// Hourly buckets of radio statistics, kept sorted by start time by RadioStatSampleInsert.
        /// </summary>
        private ObservableCollection<RadioStatisticHour> _radioStatHourColl;

        public int StructureVersion
        {
            get { return _structureVersion; }
            set { _structureVersion = value; }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        public DeviceTreeItemTyp TemplateTyp
        {
            get { return _templateTyp; }
            set { _templateTyp = value; }
        }

        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        public string Desc
        {
            get
            {
                return MirevelDevices.GetDesc(Typ);
            }
        }

        public uint Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public int Addr
        {
            get { return _addr; }
            set { _addr = value; }
        }

        public int Razdel
        {
            get { return _razdel; }
            set { _razdel = value; }
        }

        // Реальный номер раздела в окне телеметрии или в тактике из-за смещения если в мираже-10 по 485 подключен мирадж-03
        public int RazdelSelfVariable
        {
            get { return _razdelSelfVariable; }
            set { _razdelSelfVariable = value; }
        }

        public bool IsMaster
        {
            get { return _isMaster; }
            set { _isMaster = value; }
        }

        /// <summary>
        /// Per-partition tree display state. AddRazdel and AddRcd index its RcdTabName array as 17
        /// * partition + address, so each partition owns 17 consecutive slots.
        /// </summary>
        public DeviceTreeStructure TreeStructure
        {
            get { return _treeStructure; }
            set { _treeStructure = value; }
        }

        /// <summary>
        /// Static, so one value is shared by every model, and every constructor call, including
        /// those the add methods make for children, sets it back to false.
        /// </summary>
        [XmlIgnore]
        public static bool TreeStructureBlocked
        {
            get;
            set;
        }

        public string[] KeyOwners
        {
            get { return _keyOwners; }
            set { _keyOwners = value; }
        }

        public string ObjName
        {
            get { return _objName; }
            set { _objName = value; }
        }

        public string TelNum
        {
            get { return _telNum; }
            set { _telNum = value; }
        }

        public DeviceReleGroup ReleGroup
        {
            get { return _releGroup; }
            set { _releGroup = value; }
        }

        public DeviceReleGroup ReleGroup2
        {
            get { return _releGroup2; }
            set { _releGroup2 = value; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // Raises PropertyChanged only when the text actually changes, so bound views are
                // not refreshed by equal assignments.
                if (_title != value)
                {
                    _title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        public MirevelDeviceConfig Config
        {
            get { return _config; }
            set { _config = value; }
        }

        [XmlIgnore]
        public MirevelDeviceDiag Diag
        {
            get { return _diag; }
            set { _diag = value; }
        }

        [XmlIgnore]
        public MirevelDeviceModel DeviceSti
        {
            get { return _deviceSti; }
            set { _deviceSti = value; }
        }

        public System.Collections.Generic.List<MirevelDeviceModel> Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        public string Version
        {
            get
            {
                // The value "0.0.0" stored by the typed constructor reads back as a not-determined
                // label; the setter compares against the raw field, not this label.
                if (_version == "0.0.0")
                    return "Не определена";
                else
                    return _version;
            }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    this.OnPropertyChanged("Version");
                }
            }
        }

        [XmlIgnore]
        public string StatusString
        {
            get 
            { 
                return _statusString;
            }
            set 
            {
                if (_statusString != value)
                {
                    _statusString = value;
                    this.OnPropertyChanged("StatusString");
                }
            }
        }

        [XmlIgnore]
        public string OnlineStatusString
        {
            get { return _onlineStatusString; }
            set
            {
                if (_onlineStatusString != value)
                {
                    _onlineStatusString = value;
                    this.OnPropertyChanged("OnlineStatusString");
                }
            }
        }

        [XmlIgnore]
        public string ConnectType
        {
            get { return _connectType; }
            set
            {
                if (this.ConnectType != value)
                {
                    _connectType = value;
                    this.OnPropertyChanged("ConnectType");
                }
            }
        }

        [XmlIgnore]
        public MirevelDeviceConnect AttachedConnectPcn
        {
            get { return _attachedConnectPcn; }
            set { _attachedConnectPcn = value; }
        }

        [XmlIgnore]
        public MirevelDeviceConnect AttachedConnectUsb
        {
            get { return _attachedConnectUsb; }
            set { _attachedConnectUsb = value; }
        }

        [XmlIgnore]
        public MirevelDeviceConnect AttachedConnectGprsIncoming
        {
            get { return _attachedConnectGprsIncoming; }
            set { _attachedConnectGprsIncoming = value; }
        }

        /// <summary>
        /// Proxies the start index of this device's loops inside Config.BlockShls. Reads give 0
        /// when the device has no loop block, and writes are dropped in that case.
        /// </summary>
        [XmlIgnore]
        public byte ShleifsIndex
        {
            get
            {
                byte index = 0;
                if (this.Config.BlockShls != null)
                {
                    index = this.Config.BlockShls.Index;
                }
                return index;
            }
            set
            {
                if (this.Config.BlockShls != null)
                {
                    this.Config.BlockShls.Index = value;
                    // Marks the block dirty on every assignment, even when the value is unchanged.
                    this.Config.BlockShls.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Same proxy pattern as ShleifsIndex for the loop block's entry time: 0 without a loop
        /// block, and any write marks the block dirty.
        /// </summary>
        [XmlIgnore]
        public ushort ShleifsTimeEntry
        {
            get
            {
                ushort timeEntry = 0;
                if (this.Config.BlockShls != null)
                {
                    timeEntry = this.Config.BlockShls.TimeEntry;
                }
                return timeEntry;
            }
            set
            {
                if (this.Config.BlockShls != null)
                {
                    this.Config.BlockShls.TimeEntry = value;
                    this.Config.BlockShls.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Same proxy pattern for the loop block's pending flag: 0 without a loop block, and any
        /// write marks the block dirty.
        /// </summary>
        [XmlIgnore]
        public byte ShleifsFlagPending
        {
            get
            {
                byte flagPending = 0;
                if (this.Config.BlockShls != null)
                {
                    flagPending = this.Config.BlockShls.FlagPending;
                }
                return flagPending;
            }
            set
            {
                if (this.Config.BlockShls != null)
                {
                    this.Config.BlockShls.FlagPending = value;
                    this.Config.BlockShls.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Same proxy pattern over Config.BlockTamper: reads give 0 when the block is absent, and
        /// writes mark it dirty unconditionally.
        /// </summary>
        [XmlIgnore]
        public byte TamperFlag
        {
            get
            {
                byte flag = 0;
                if (this.Config.BlockTamper != null)
                {
                    flag = this.Config.BlockTamper.Flag;
                }
                return flag;
            }
            set
            {
                if (this.Config.BlockTamper != null)
                {
                    this.Config.BlockTamper.Flag = value;
                    this.Config.BlockTamper.IsDirty = true;
                }
            }
        }

        [XmlIgnore]
        public System.Collections.Generic.List<JournalLogEvent> JournalEventsList
        {
            get { return _jrEventsList; }
            set { _jrEventsList = value; }
        }

        [XmlIgnore]
        public MirevelDeviceModelConstJournal JournalTyp
        {
            get { return _jrTyp; }
            set { _jrTyp = value; }
        }

        public MirevelDeviceTyp TypLastAdded
        {
            get { return _typLastAdded; }
            set { _typLastAdded = value; }
        }

        [XmlIgnore]
        public DeviceConnectTyp ConnectTyp
        {
            get;
            set;
        }

        [XmlIgnore]
        public string Rs232Port
        {
            get;
            set;
        }

        [XmlIgnore]
        public string Rs232Baudrate
        {
            get;
            set;
        }

        [XmlIgnore]
        public string ModemPort
        {
            get;
            set;
        }

        [XmlIgnore]
        public string ModemBaudrate
        {
            get;
            set;
        }

        [XmlIgnore]
        public string ModemInitString
        {
            get;
            set;
        }

        [XmlIgnore]
        public string TcpAddress
        {
            get;
            set;
        }

        [XmlIgnore]
        public string TcpPort
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsPcnConnected
        {
            get;
            set;
        }

        [XmlIgnore]
        public string LinkPassNew
        {
            get;
            set;
        }

        [XmlIgnore]
        public MirevelOnline OnlinePcn
        {
            get { return _onlinePcn; }
            set { _onlinePcn = value; }
        }

        [XmlIgnore]
        public MirevelOnline OnlineUsb
        {
            get { return _onlineUsb; }
            set { _onlineUsb = value; }
        }

        [XmlIgnore]
        public bool IsDeviceDeleted
        {
            get;
            set;
        }

        /// <summary>
        /// Reads and writes the table-enable flag of calibration block 0_0, but only while all five
        /// calibration blocks 0_0 to 4_0 exist.
        /// </summary>
        [XmlIgnore]
        public bool IsSibAnalogInTypeInternal
        {
            get 
            {
                if (this.Config.BlockSibCalib_0_0 != null &&
                    this.Config.BlockSibCalib_1_0 != null &&
                    this.Config.BlockSibCalib_2_0 != null &&
                    this.Config.BlockSibCalib_3_0 != null &&
                    this.Config.BlockSibCalib_4_0 != null)
                {
                    if (this.Config.BlockSibCalib_0_0.CommonBlock.TableEna)
                        return true;
                    else
                        return false;
                }
                // With any of the five blocks missing, the getter reports true and the setter does
                // nothing.
                return true;
            }
            set 
            {
                if (this.Config.BlockSibCalib_0_0 != null &&
                    this.Config.BlockSibCalib_1_0 != null &&
                    this.Config.BlockSibCalib_2_0 != null &&
                    this.Config.BlockSibCalib_3_0 != null &&
                    this.Config.BlockSibCalib_4_0 != null)
                {
                    this.Config.BlockSibCalib_0_0.CommonBlock.TableEna = value;
                    this.Config.BlockSibCalib_0_0.IsDirty = true;

                    // Enabling the table on block 0_0 switches it off on blocks 1_0 to 4_0 and
                    // marks them dirty, so afterwards only block 0_0 of the five has it on.
                    // Writing false touches block 0_0 alone.
                    if (value)
                    {
                        this.Config.BlockSibCalib_1_0.CommonBlock.TableEna = false;
                        this.Config.BlockSibCalib_2_0.CommonBlock.TableEna = false;
                        this.Config.BlockSibCalib_3_0.CommonBlock.TableEna = false;
                        this.Config.BlockSibCalib_4_0.CommonBlock.TableEna = false;

                        this.Config.BlockSibCalib_1_0.IsDirty = true;
                        this.Config.BlockSibCalib_2_0.IsDirty = true;
                        this.Config.BlockSibCalib_3_0.IsDirty = true;
                        this.Config.BlockSibCalib_4_0.IsDirty = true;
                    }
                }
            }
        }

        public bool ModelWasNeverRead
        {
            get;
            set;
        }

        [XmlIgnore]
        public UInt32 SerialNew
        {
            get;
            set;
        }

        public bool VersionWasNeverRead
        {
            get;
            set;
        }

        [XmlIgnore]
        public int DeviceProbeByVersionRequest
        {
            get;
            set;
        }

        // Открывается обзорное окно с выбранным ключом
        [XmlIgnore]
        public int KeySelected
        {
            get;
            set;
        }

        /// <summary>
        /// Get-only but not XmlIgnore'd. XmlSerializer fills a get-only collection property by
        /// adding items to the existing instance, so the constructor must create it before
        /// deserialization.
        /// </summary>
        public ObservableCollection<MirevelDeviceTask> TaskColl
        {
            get { return _taskColl; }
        }

        [XmlIgnore]
        public ObservableCollection<MirevelDeviceTask> TaskCollOrdered
        {
            get { return _taskCollOrdered; }
        }

        [XmlIgnore]
        public ObservableCollection<RadioStatisticHour> RadioStatHourColl
        {
            get { return _radioStatHourColl; }
        }

        /// <summary>
        /// Index into RadioStatHourColl of the current bucket. RadioStatSampleInsert moves it to
        /// each newly created bucket and compares against it to decide whether to set
        /// RadioStatIsChanged.
        /// </summary>
        [XmlIgnore]
        public int RadioStatHourPtr
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool RadioStatIsChanged
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool RadioStatIsEnabled
        {
            get;
            set;
        }

        public string Imsi1
        {
            get;
            set;
        }

        public string Imsi2
        {
            get;
            set;
        }

        public string Imei1
        {
            get;
            set;
        }

        public string Imei2
        {
            get;
            set;
        }

        [XmlIgnore]
        public string WiaHost
        {
            get;
            set;
        }

        [XmlIgnore]
        public string WiaToken
        {
            get;
            set;
        }

        /// <summary>
        /// Sets defaults only; XmlSerializer needs this public parameterless constructor. _devices,
        /// _config, _version and _title stay null here and come from the XML or from the typed
        /// constructor, and _diag waits for CheckDiagAfterDeserialize.
        /// </summary>
        public MirevelDeviceModel()
            : base()
        {
            this.StructureVersion = 1;
            this.TemplateName = "";
            this.TemplateTyp = DeviceTreeItemTyp.Unknow;

            // Resets a static flag, so creating any model, child models included, clears it for
            // all instances.
            MirevelDeviceModel.TreeStructureBlocked = false;

            _jrEventsList = new System.Collections.Generic.List<JournalLogEvent>();
            _jrTyp = null;

            _statusString = "Не определено";
            _onlineStatusString = "Не определено";
            _connectType = "Не определено";

            this.ObjName = "";
            this.TelNum = "";
            // Allocated before deserialization, so a stored array replaces it, and XML without one
            // keeps this empty array of the right length.
            this.KeyOwners = new string[DeviceBlockKeys.KEYS_COUNT];
            this.TypLastAdded = MirevelDeviceTyp.Unknow;

            this.ConnectTyp = DeviceConnectTyp.Unknow;
            this.Rs232Port = "";
            this.Rs232Baudrate = "";
            this.ModemPort = "";
            this.ModemBaudrate = "";
            this.ModemInitString = "";
            this.TcpAddress = "";
            this.TcpPort = "";
            this.IsPcnConnected = false;
            this.LinkPassNew = "";

            _errConnectNullReason = "";

            this.OnlinePcn = MirevelOnline.Offline;
            this.OnlineUsb = MirevelOnline.Offline;

            this.IsDeviceDeleted = false;

            this.ModelWasNeverRead = false;
            this.VersionWasNeverRead = true;

            this.SerialNew = 0;
            this.DeviceProbeByVersionRequest = -1;

            _modelLock = new object();

            this.KeySelected = -1;

            _taskColl = new ObservableCollection<MirevelDeviceTask>();
            _taskCollOrdered = new ObservableCollection<MirevelDeviceTask>();

            _radioStatHourColl = new ObservableCollection<RadioStatisticHour>();
            this.RadioStatHourPtr = 0;
            this.RadioStatIsChanged = true;
            this.RadioStatIsEnabled = false;

            this.Imsi1 = "";
            this.Imsi2 = "";
            this.Imei1 = "";
            this.Imei2 = "";
            
            _razdel = 0;
            // The default own partition number 1 is what PartiteGetSelfNumber returns for
            // Mirag_GE_iX_01 until PartiteSetSelfNumber sees the device report 0 or 1.
            _razdelSelfVariable = 1;

            this.WiaHost = "";
            this.WiaToken = "";
        }

        /// <summary>
        /// Builds a fresh model of the given type with address 0, master set, an empty Devices
        /// list, a Config created for the type, version "0.0.0" and an empty title. The add methods
        /// create children through this constructor with serial 0.
        /// </summary>
        public MirevelDeviceModel(MirevelDeviceTyp typ, uint serial)
            : this()
        {
            _typ = typ;
            _serial = serial;

            _addr = 0;
            _isMaster = true;
            _devices = new System.Collections.Generic.List<MirevelDeviceModel>();
            _config = new MirevelDeviceConfig(typ);

            _version = "0.0.0";
            _title = "";

            // Runs the same post-load checks as ProcessAfterDeserialize, so a new model gets its
            // eight tasks, its ordered task list and its Diag without going through XML. Devices
            // is empty here, so CheckDiagAfterDeserialize only creates this model's own Diag.
            this.CheckTasksAfterDeserialize();
            this.CheckDiagAfterDeserialize();
            this.CheckKeyOwnersAfterDeserialize();
        }
       
        /// <summary>
        /// Waits up to 7000 ms for the per-model monitor and returns false on timeout. Only a true
        /// result must be paired with ModelUnlock on the same thread. Monitor is reentrant, so the
        /// owning thread can take it again and must then release it as many times.
        /// </summary>
        public bool ModelLockTry()
        {
            return Monitor.TryEnter(_modelLock, 7000);
        }

        /// <summary>
        /// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold
        /// the lock, so call this only after a successful ModelLockTry.
        /// </summary>
        public void ModelUnlock()
        {
            Monitor.Exit(_modelLock);
        }

        /// <summary>
        /// Example: serial 1234 gives "[1234] - " followed by the Desc text for Typ.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}] - {1}", this.Serial, this.Desc);
        }

        /// <summary>
        /// Orders devices by serial number only. obj must be a MirevelDeviceModel, or the cast
        /// throws.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            MirevelDeviceModel obj2 = (MirevelDeviceModel)obj;
            if (this.Serial > obj2.Serial)
                return 1;
            if (this.Serial < obj2.Serial)
                return -1;

            return 0;
        }

        /// <summary>
        /// Checks the model itself first, then its direct children in list order, and returns the
        /// first address match or null; grandchildren are not searched.
        /// </summary>
        public MirevelDeviceModel GetModelByAddr(int addr)
        {
            if (this.Addr == addr)
                return this;

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Addr == addr)
                    return modelChild;
            }
            return null;
        }

        // В жмд216 и сти смку может быть несколько мастеров разных разделов (от 0 до 15)
        public MirevelDeviceModel GetModelByRazdel(int razdel)
        {
            // The model's own partition matches whatever its IsMaster value. Among children only a
            // master counts, and the first one in Devices order is returned.
            if (this.Razdel == razdel)
                return this;

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Razdel == razdel && modelChild.IsMaster)
                    return modelChild;
            }
            return null;
        }

        /// <summary>
        /// Like GetModelByAddr but skips the model itself, so the root's own address is never
        /// matched; AddOrReplaceModule uses it for the module addresses 129 and 130.
        /// </summary>
        public MirevelDeviceModel GetModelByModule(int addr)
        {
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Addr == addr)
                    return modelChild;
            }
            return null;
        }

        /// <summary>
        /// Chooses the connection for ConnectTyp and reuses connectCurrent whenever it is still
        /// connected. Otherwise each channel either reuses an attached connection or builds a new
        /// one from the stored port, phone, host or token settings; only the USB port scan calls
        /// Connect before returning. A null result means no channel, and _errConnectNullReason may
        /// then hold the cause for GetDeviceConnectNullReason.
        /// </summary>
        public MirevelDeviceConnect GetDeviceConnect(MirevelDeviceConnect connectCurrent)
        {
            // Cleared first so that a reason left by an earlier call is not reported for this one.
            _errConnectNullReason = "";

            MirevelDeviceConnect pcnConnect = this.AttachedConnectPcn;

            // Auto falls back to the attached server connection without the lock and type/serial
            // binding done in the Pcn branch below, and returns null if none is attached.
            if (this.ConnectTyp == DeviceConnectTyp.Auto)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                {
                    return connectCurrent;
                }

                return pcnConnect;
            }

            if (this.ConnectTyp == DeviceConnectTyp.Usb)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                {
                    return connectCurrent;
                }

                // An attached connection is used only if it really is a USB connection; the link
                // password is refreshed on it before it is handed out.
                if (this.AttachedConnectUsb != null && this.AttachedConnectUsb.ConnectTyp == DeviceConnectTyp.Usb)
                {
                    this.AttachedConnectUsb.LinkPass = this.LinkPassGet();
                    return this.AttachedConnectUsb;
                }

                // Only these four types are searched for on USB ports; for any other type the Usb
                // channel returns null with no reason set.
                if (this.Typ == MirevelDeviceTyp.Mirag_M4_03 ||
                    this.Typ == MirevelDeviceTyp.Mirag_M8_03 ||
                    this.Typ == MirevelDeviceTyp.Mirag_T4_02 ||
                    this.Typ == MirevelDeviceTyp.Mirag_SD_02)
                {
                    // Tries each port in turn and returns the first connection that connects. Each
                    // failure overwrites the reason, so after a full miss the reason holds the
                    // last port's error.
                    foreach (string port in Hardware.GetListMirevelUsb())
                    {
                        MirevelDeviceConnect connectUsb = new MirevelDeviceConnect(port, this.LinkPassGet(), this.Typ, this.Serial);

                        if (connectUsb.Connect(this.Typ, this.Serial, null))
                        {
                            return connectUsb; 
                        }
                        _errConnectNullReason = connectUsb.LastError.Message;
                    }
                }
                return null;
            }

            // Server channels: a live current connection is reused after binding it to this type
            // and serial; otherwise the attached server connection is taken under its lock.
            if (this.ConnectTyp == DeviceConnectTyp.Pcn || this.ConnectTyp == DeviceConnectTyp.PcnDrive)
            {
                // Mirag_GET_01 cannot be reached through the server; for the Pcn channel
                // GetDeviceConnectNullReason returns the matching message.
                if (this.Typ == MirevelDeviceTyp.Mirag_GET_01)
                {
                    return null;
                }

                if (connectCurrent != null)
                {
                    if (connectCurrent.IsConnected)
                    {
                        connectCurrent.PcnApplySameTypSerial(this.Typ, this.Serial);
                        return connectCurrent;
                    }
                    else
                    {
                        // A dead connection that still holds its lock has the lock released here,
                        // before a new lock is tried below, so the server channel can be taken
                        // again.
                        if (connectCurrent.IsLocked)
                        {
                            connectCurrent.IsLocked = false;

                            try
                            {
                                // Monitor.Exit throws SynchronizationLockException when this
                                // thread does not own the lock, and the empty catch swallows that.
                                Monitor.Exit(connectCurrent.Lock);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                if (pcnConnect != null)
                {
                    if (pcnConnect.ConnectTyp == DeviceConnectTyp.Pcn || pcnConnect.ConnectTyp == DeviceConnectTyp.PcnDrive)
                    {
                        // Waits up to 7000 ms for the shared server channel. On success the
                        // monitor stays held after return and IsLocked records this. Code in this
                        // class releases it only in the branch above, when that connection comes
                        // back as connectCurrent while not connected.
                        if (Monitor.TryEnter(pcnConnect.Lock, 7000))
                        {
                            pcnConnect.IsLocked = true;
                            pcnConnect.PcnApplySameTypSerial(this.Typ, this.Serial);
                            return pcnConnect;
                        }

                        // Timeout reason: the channel is busy with tasks. If the attached
                        // connection is missing or of another type, no reason is set and the
                        // not-in-server-list message applies.
                        _errConnectNullReason = "Ожидание канала связи (выполняются задачи)...";
                    }
                }
                return null;
            }

            // Modem data call: needs both a phone number and a modem port; the baud rate text is
            // parsed with ToIntEx(10).
            if (this.ConnectTyp == DeviceConnectTyp.Data)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                    return connectCurrent;

                if (this.TelNum != "" && this.ModemPort != "")
                {
                    return new MirevelDeviceConnect(this.ModemPort, this.ModemBaudrate.ToIntEx(10), this.TelNum, this.ModemInitString, this.LinkPassGet(), this.Typ, this.Serial);
                }
                else
                {
                    return null;
                }
            }

            // Serial port: needs only the port name; the baud rate is parsed the same way as for
            // the modem.
            if (this.ConnectTyp == DeviceConnectTyp.Rs232)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                    return connectCurrent;

                if (this.Rs232Port != "")
                {
                    return new MirevelDeviceConnect(this.Rs232Port, this.Rs232Baudrate.ToIntEx(10), this.LinkPassGet(), this.Typ, this.Serial);
                }
                else
                {
                    return null;
                }
            }

            // Needs both host and token. This connection is built without the link password, type
            // or serial.
            if (this.ConnectTyp == DeviceConnectTyp.Wia)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                    return connectCurrent;

                if (this.WiaHost != "" && this.WiaToken != "")
                {
                    return new MirevelDeviceConnect(this.WiaHost, this.WiaToken);
                }
                else
                {
                    return null;
                }
            }

            // This method never creates an incoming GPRS connection; one is used only if attached
            // with the matching type.
            if (this.ConnectTyp == DeviceConnectTyp.GprsIncoming)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                    return connectCurrent;

                if (this.AttachedConnectGprsIncoming != null && this.AttachedConnectGprsIncoming.ConnectTyp == DeviceConnectTyp.GprsIncoming)
                {
                    return this.AttachedConnectGprsIncoming;
                }
                else
                {
                    return null;
                }
            }

            // TCP needs both the address and the port text; the port is passed on as a string.
            if (this.ConnectTyp == DeviceConnectTyp.Tcp)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                    return connectCurrent;

                if (this.TcpAddress != "" && this.TcpPort != "")
                {
                    return new MirevelDeviceConnect(this.TcpAddress, this.TcpPort, this.LinkPassGet(), this.Typ, this.Serial);
                }
                else
                {
                    return null;
                }
            }

            // Reached for Unknow, the constructor default, and for any channel type not handled
            // above.
            return null;
        }

        /// <summary>
        /// Variant for XMODEM transfers. Only the Rs232 channel is supported, and its connection is
        /// built from port and baud rate alone, without password, type or serial. Any other channel
        /// type returns null with a mismatch reason.
        /// </summary>
        public MirevelDeviceConnect GetDeviceConnectXmodem(MirevelDeviceConnect connectCurrent)
        {
            _errConnectNullReason = "";

            if (this.ConnectTyp == DeviceConnectTyp.Rs232)
            {
                if (connectCurrent != null && connectCurrent.IsConnected)
                    return connectCurrent;

                if (this.Rs232Port != "")
                {
                    return new MirevelDeviceConnect(this.Rs232Port, this.Rs232Baudrate.ToIntEx(10));
                }
                else
                {
                    return null;
                }
            }
            else
            {
                _errConnectNullReason = "Несоответствие типа канала для протокола XMODEM";
            }
            return null;
        }

        /// <summary>
        /// Turns a null from GetDeviceConnect into a user message, so call it after that call while
        /// _errConnectNullReason is still set. Checks run from the basic causes (unsupported type,
        /// no server session, missing settings) to the recorded reason. Rs232, Tcp, Auto and
        /// GprsIncoming, and Data or Wia with complete settings, fall through to the generic
        /// not-connected text.
        /// </summary>
        public string GetDeviceConnectNullReason()
        {
            if (this.ConnectTyp == DeviceConnectTyp.Pcn)
            {
                if (this.Typ == MirevelDeviceTyp.Mirag_GET_01)
                {
                    return "Подключение через сервер невозможно для данного типа устройства";
                }

                if (!this.IsPcnConnected)
                {
                    return "Нет подключения к серверу, используйте меню 'Файл' - 'Подключиться к серверу ПЦН...'";
                }

                // Set when the channel lock timed out; otherwise the device is reported as missing
                // from the server list.
                if (_errConnectNullReason != "")
                {
                    return _errConnectNullReason;
                }
                return "Устройства нет в списке сервера ПЦН";
            }

            if (this.ConnectTyp == DeviceConnectTyp.PcnDrive)
            {
                if (!this.IsPcnConnected)
                {
                    return "Нет подключения к серверу, используйте меню 'Файл' - 'Подключиться к серверу...'";
                }

                if (_errConnectNullReason != "")
                {
                    return _errConnectNullReason;
                }
                return "Устройства нет в списке сервера";
            }

            if (this.ConnectTyp == DeviceConnectTyp.Data)
            {
                if (this.TelNum == "")
                {
                    return "Номер не указан, используйте в всплывающем меню 'Свойства' поле 'Номер телефона дозвона по DATA каналу'";
                }
                else if (this.ModemPort == "")
                {
                    return "СОМ порт не указан, отсутствует в системе";
                }
            }
            else if (this.ConnectTyp == DeviceConnectTyp.Usb)
            {
                if (_errConnectNullReason != "")
                {
                    return _errConnectNullReason;
                }
            }
            else if (this.ConnectTyp == DeviceConnectTyp.Wia)
            {
                if (this.WiaHost == "")
                {
                    return "Хост не указан в параметрах соединения через Wialon";
                }
                else if (this.WiaToken == "")
                {
                    return "Токен не указан в параметрах соединения через Wialon";
                }
            }
            return "Устройство не подключено";
        }
    
        /// <summary>
        /// One file per serial under the devices folder, so models with the same serial, including
        /// children created with serial 0, map to the same file name.
        /// </summary>
        public string GetDeviceFileName()
        {
            return Program.DirName + "\\devices\\" + this.Serial.ToString() + ".xml";
        }

        /// <summary>
        /// Creates the folder on first use, then writes the whole model, children included, with
        /// Xmler.SaveSerialize. A false result shows an error naming the device and serial; nothing
        /// is thrown.
        /// </summary>
        public void Save()
        {
            string devicesPathName = Program.DirName + "\\devices";

            if (!System.IO.Directory.Exists(devicesPathName))
            {
                System.IO.Directory.CreateDirectory(devicesPathName);
            }

            if (!Xmler.SaveSerialize(this.GetDeviceFileName(), this))
            {
                WindowMessageBox.ShowError("Ошибка сохранения конфигурации " + this.Desc + ", S/N " + this.Serial.ToString() + ".\nВероятная причина - один или несколько параметров имеют неизвестные для данной версии приложения значения\n1. Проверьте что вы используете максимально новую версию приложения.\n2. Если проблема осталась, выполните сброс конфигурации с записью в контроллер.");
            }
        }

        /// <summary>
        /// Creates a partition master child with serial 0 and inserts it into Devices. In a rebuild
        /// from the RS485 table the tree's per-partition display state is kept; otherwise it is
        /// reset for that partition.
        /// </summary>
        public MirevelDeviceModel AddRazdel(MirevelDeviceTyp typ, int razdel, int addr, bool isRebuildFromRs485)
        {
            MirevelDeviceModel modelChild = new MirevelDeviceModel(typ, 0);
            modelChild.Addr = addr;
            modelChild.Razdel = razdel;
            modelChild.IsMaster = true;
            modelChild.DeviceSti = this;
            if (!isRebuildFromRs485)
            {
                this.TreeStructure.RazdelExpanded[razdel] = true;
                this.TreeStructure.RazdelSelected[razdel] = false;
                this.TreeStructure.ObjNameRazdel[razdel] = "";
                this.TreeStructure.RazdelTabName[razdel] = "";
                // Clears the 17 RcdTabName slots of the partition, 17 * razdel through 17 * razdel
                // + 16; for partition 2 that is slots 34 to 50.
                for (int rcdDefaultTabIdx = 17 * razdel; rcdDefaultTabIdx < (17 * razdel + 17); rcdDefaultTabIdx++)
                {
                    this.TreeStructure.RcdTabName[rcdDefaultTabIdx] = "";
                }
            }

            // Walks back from the end past every child whose partition is equal or higher, so the
            // master lands before the existing children of its partition. Example: with partitions
            // [1, 1, 3], razdel 2 gives index 2 and razdel 1 gives index 0.
            int index = this.Devices.Count;
            if (index > 0)
            {
                do
                {
                    if (this.Devices[index - 1].Razdel < razdel)
                        break;

                    index--;
                } 
                while (index != 0);
            }
            this.Devices.Insert(index, modelChild);
            return modelChild;
        }

        /// <summary>
        /// Checks the existing children and proposes the lowest free partition and address for a
        /// new partition, filling razdelUsed and rcdUsed for the caller. Returns false after
        /// showing a message when an existing child is out of range or repeats an address, or when
        /// no partition or address is free.
        /// </summary>
        public bool GetRazdelAddApproval(out int razdel, out int addr, out bool[] razdelUsed, out bool[] rcdUsed)
        {
            razdel = 0;
            addr = 0;
            // Addresses 1 to 16 are available, with slot 0 pre-marked used. Partitions 1 to 15 are
            // available, with partition 0 pre-marked used since it is the root's own.
            int rcdCountExist = 16;
            int razdelCountExist = 15;
            razdelUsed = new bool[16];
            rcdUsed = new bool[17];
            razdelUsed[0] = true;
            rcdUsed[0] = true;
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Typ == MirevelDeviceTyp.SMKU_02_Prof ||
                    modelChild.Typ == MirevelDeviceTyp.Stemax_UPS122)
                {
                    // Разделы и адреса СМКУ и Stemax UPS122 в заголовок не входят - проверка не выполняется
                    continue;
                }

                if (modelChild.Razdel < 0 || modelChild.Razdel >= 16)
                {
                    WindowMessageBox.ShowError("Обнаружен существующий раздел за пределами диапазона, ошибка добавления раздела");
                    return false;
                }
                // A partition counts once however many children share it; a child in partition 0
                // does not lower the count because that slot starts used.
                if (!razdelUsed[modelChild.Razdel])
                {
                    razdelUsed[modelChild.Razdel] = true;
                    razdelCountExist--;
                }

                if (modelChild.Addr < 1 || modelChild.Addr >= 17)
                {
                    WindowMessageBox.ShowError("Обнаружен существующий адрес ПКП за пределами диапазона, ошибка добавления раздела");
                    return false;
                }
                // Unlike a partition, an address may appear only once among the checked children.
                if (rcdUsed[modelChild.Addr])
                {
                    WindowMessageBox.ShowError("Обнаружен существующий повтор адреса ПКП, ошибка добавления раздела");
                    return false;
                }
                rcdUsed[modelChild.Addr] = true;
                rcdCountExist--;
            }
            // Example: children at partitions 1, 1 and 2 with addresses 1, 2 and 3 leave 13
            // partitions and 13 addresses, and the loops below propose partition 3 and address 4.
            if (razdelCountExist <= 0)
            {
                WindowMessageBox.ShowWarning("Невозможно добавить раздел, все доступные разделы заняты");
                return false;
            }
            if (rcdCountExist <= 0)
            {
                WindowMessageBox.ShowWarning("Невозможно добавить раздел, все доступные адреса ПКП заняты");
                return false;
            }
            // Both searches start at 0, but slot 0 is always marked used, so both proposals are at
            // least 1.
            for (int razdel2 = 0; razdel2 < 16; razdel2++)
            {
                if (!razdelUsed[razdel2])
                {
                    razdel = razdel2;
                    break;
                }
            }
            for (int addr2 = 0; addr2 < 17; addr2++)
            {
                if (!rcdUsed[addr2])
                {
                    addr = addr2;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a child device with serial 0, picks its loop start index, and inserts it so that
        /// Devices stays ordered by partition and then by address; isMaster decides whether it
        /// leads its partition.
        /// </summary>
        public MirevelDeviceModel AddRcd(MirevelDeviceTyp typ, int razdel, int addr, bool isMaster, bool isRebuildFromRs485)
        {
            MirevelDeviceModel modelChild = new MirevelDeviceModel(typ, 0);
            modelChild.Addr = addr;
            modelChild.Razdel = razdel;
            modelChild.IsMaster = isMaster;
            modelChild.DeviceSti = this;
            if (!isRebuildFromRs485)
            {
                if (addr < 17) // Адреса СМКУ (20-23) и Stemax_UPS122 (31-38) в RcdTabName не входят
                {
                    this.TreeStructure.RcdTabName[17 * razdel + addr] = "";
                }
            }

            // First walk: steps back past children of a higher partition, landing after the last
            // child whose partition is equal or lower.
            int index = this.Devices.Count;
            if (index > 0)
            {
                do
                {
                    if (this.Devices[index - 1].Razdel <= razdel)
                        break;

                    index--;
                } 
                while (index != 0);
            }
            // Second walk: steps back while the previous child has an equal or higher address and
            // an equal or higher partition. Example: [p1 a1, p1 a5, p2 a3] plus p1 a3 gives index
            // 2 after the first walk and 1 after this one, producing [p1 a1, p1 a3, p1 a5, p2 a3].
            if (index > 0)
            {
                do
                {
                    if (this.Devices[index - 1].Addr < addr || this.Devices[index - 1].Razdel < razdel)
                        break;

                    index--;
                }
                while (index != 0);
            }
            // Runs before the insert, so the new child's own loops are not yet in the used map
            // that SetShlsStartIndex builds.
            this.SetShlsStartIndex(modelChild);
            this.Devices.Insert(index, modelChild);
            return modelChild;
        }

        /// <summary>
        /// Like GetRazdelAddApproval but for addresses only: it proposes the lowest free address
        /// from 1 to 16 and reports how many remain in countRcd. With none left it still returns
        /// true, with addr 0 and countRcd 0; false is returned only for invalid existing children.
        /// </summary>
        public bool GetRcdAddSkpApproval(out int addr, out int countRcd, out bool[] rcdUsed)
        {
            addr = 0;
            countRcd = 16;
            rcdUsed = new bool[17];
            rcdUsed[0] = true;
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Typ == MirevelDeviceTyp.SMKU_02_Prof ||
                    modelChild.Typ == MirevelDeviceTyp.Stemax_UPS122)
                {
                    // Адреса СМКУ и Stemax UPS122 в заголовок не входят - проверка не выполняется
                    continue;
                }

                if (modelChild.Addr < 1 || modelChild.Addr >= 17)
                {
                    WindowMessageBox.ShowError("Обнаружен существующий адрес за пределами диапазона, ошибка добавления ПКП");
                    return false;
                }
                if (rcdUsed[modelChild.Addr])
                {
                    WindowMessageBox.ShowError("Обнаружен существующий повтор адреса, ошибка добавления ПКП");
                    return false;
                }
                rcdUsed[modelChild.Addr] = true;
                countRcd--;
            }
            if (countRcd <= 0)
            {
                return true; // Будет выдано сообщение о невозможности добавить ПКП
            }
            for (int rcd = 0; rcd < 17; rcd++)
            {
                if (!rcdUsed[rcd])
                {
                    addr = rcd;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Same scheme for the SMKU_02_Prof address range 20 to 23, mapped to rcdUsed slots 0 to 3;
        /// only children of that type are checked. Example: with addresses 20 and 22 taken the
        /// result is addr 21 and countRcd 2; with all four taken addr stays 20.
        /// </summary>
        public bool GetRcdAddSmkuApproval(out int addr, out int countRcd, out bool[] rcdUsed)
        {
            addr = 20;
            countRcd = 4;
            rcdUsed = new bool[4];
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Typ == MirevelDeviceTyp.SMKU_02_Prof)
                {
                    if (modelChild.Addr < 20 || modelChild.Addr > 23)
                    {
                        WindowMessageBox.ShowError("Обнаружен существующий адрес СМКУ за пределами диапазона, ошибка добавления ПКП");
                        return false;
                    }
                    if (rcdUsed[modelChild.Addr - 20])
                    {
                        WindowMessageBox.ShowError("Обнаружен существующий повтор адреса СМКУ, ошибка добавления ПКП");
                        return false;
                    }
                    rcdUsed[modelChild.Addr - 20] = true;
                    countRcd--;
                }
            }
            if (countRcd <= 0)
            {
                return true; // Будет выдано сообщение о невозможности добавить ПКП
            }
            for (int rcd = 0; rcd < 4; rcd++)
            {
                if (!rcdUsed[rcd])
                {
                    addr = 20 + rcd;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Same scheme for Stemax_UPS122 addresses 31 to 38 in slots 0 to 7; when all are taken
        /// addr stays 31 and countRcd is 0.
        /// </summary>
        public bool GetRcdAddUpsApproval(out int addr, out int countRcd, out bool[] rcdUsed)
        {
            addr = 31;
            countRcd = 8;
            rcdUsed = new bool[8];
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Typ == MirevelDeviceTyp.Stemax_UPS122)
                {
                    if (modelChild.Addr < 31 || modelChild.Addr > 38)
                    {
                        WindowMessageBox.ShowError("Обнаружен существующий адрес Stemax UPS122 за пределами диапазона, ошибка добавления ПКП");
                        return false;
                    }
                    if (rcdUsed[modelChild.Addr - 31])
                    {
                        WindowMessageBox.ShowError("Обнаружен существующий повтор адреса Stemax UPS122, ошибка добавления ПКП");
                        return false;
                    }
                    rcdUsed[modelChild.Addr - 31] = true;
                    countRcd--;
                }
            }
            if (countRcd <= 0)
            {
                return true; // Будет выдано сообщение о невозможности добавить ПКП
            }
            for (int rcd = 0; rcd < 8; rcd++)
            {
                if (!rcdUsed[rcd])
                {
                    addr = 31 + rcd;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the address of the first Stemax_RZE_Livi child in Devices order, or 0 when there
        /// is none.
        /// </summary>
        public int GetRzeAddr()
        {
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Typ == MirevelDeviceTyp.Stemax_RZE_Livi)
                {
                    return modelChild.Addr;
                }
            }
            return 0;
        }

        /// <summary>
        /// Places a module at address 129 or 130; any other address returns null. A child already
        /// at that address is returned as is when its type matches. Otherwise it is removed,
        /// dropping its configuration, before the new model is inserted.
        /// </summary>
        public MirevelDeviceModel AddOrReplaceModule(MirevelDeviceTyp typ, int addr)
        {
            if (addr != 129 && addr != 130)
            {
                return null;
            }

            MirevelDeviceModel modelChild = this.GetModelByModule(addr);
            if (modelChild != null)
            {
                if (modelChild.Typ == typ)
                {
                    return modelChild;
                }
                this.Devices.Remove(modelChild);
            }

            MirevelDeviceModel modelModule = new MirevelDeviceModel(typ, 0);
            modelModule.Addr = addr;
            modelModule.DeviceSti = this;

            // Walks back past children with an equal or higher address and inserts after the last
            // lower one; partitions play no part here.
            int index = this.Devices.Count;
            if (index > 0)
            {
                do
                {
                    if (this.Devices[index - 1].Addr < addr)
                        break;

                    index--;
                }
                while (index != 0);
            }
            this.Devices.Insert(index, modelModule);
            return modelModule;
        }

        public bool LinkPassIsSupported()
        {
            return false;
        }

        public string LinkPassGet()
        {
            return "11111";
        }

        public void LinkPassSet(string pass)
        {
        }

        /// <summary>
        /// Decides from the type, and for three types also the firmware version, whether partitions
        /// are offered. An unknown version counts as new enough: Mirag_M4_03 and Mirag_M8_03 hide
        /// partitions only when the version is known and below 1.8.97, and Mirag_M8_10 only below
        /// 1.5.1. The listed types always show them, and every other type never does.
        /// </summary>
        public bool IsPartitionsVisible()
        {
            if (this.Typ == MirevelDeviceTyp.Mirag_M4_03 || this.Typ == MirevelDeviceTyp.Mirag_M8_03)
            {
                if (this.Config.BlockVersion.IsVerKnown() && this.Config.BlockVersion.IsVerBelow(1, 8, 97))
                    return false;
                return true;
            }
            if (this.Typ == MirevelDeviceTyp.Mirag_M8_10)
            {
                if (this.Config.BlockVersion.IsVerKnown() && this.Config.BlockVersion.IsVerBelow(1, 5, 1))
                    return false;
                return true;
            }
            if (this.Typ == MirevelDeviceTyp.STEMAX_MX810 ||
                this.Typ == MirevelDeviceTyp.Mirag_M8_11 ||
                this.Typ == MirevelDeviceTyp.STEMAX_ESP ||
                this.Typ == MirevelDeviceTyp.Mirag_M8_04 ||
                this.Typ == MirevelDeviceTyp.STEMAX_MX820 ||
                this.Typ == MirevelDeviceTyp.STEMAX_MX830 ||
                this.Typ == MirevelDeviceTyp.STEMAX_MX840 ||
                this.Typ == MirevelDeviceTyp.STEMAX_FX810 ||
                this.Typ == MirevelDeviceTyp.STEMAX_FX410 ||
                this.Typ == MirevelDeviceTyp.STEMAX_FX210 ||
                this.Typ == MirevelDeviceTyp.Mirag_GE_X8_01 ||
                this.Typ == MirevelDeviceTyp.Mirag_GE_RX4_01 ||
                this.Typ == MirevelDeviceTyp.Mirag_GE_RX4_02 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX400 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX410 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX810 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX812 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX820 ||
                this.Typ == MirevelDeviceTyp.Mirag_S4 ||
                this.Typ == MirevelDeviceTyp.LiviSmartHub ||
                this.Typ == MirevelDeviceTyp.STEMAX_RX410
                )
            {
                return true;
            }

            return false;
        }

        public int PartiteGetSelfNumber()
        {
            // Внимание! Метод не относится к разделам внутри СКП, а относится только к внешним подключенным по RS485. Метод определяет смещение внешних!
            if (this.Typ == MirevelDeviceTyp.Mirag_GE_iX_01)
            {
                // Only Mirag_GE_iX_01 takes its offset from RazdelSelfVariable; every other type
                // uses the fixed start from MirevelDeviceModelConst.GetPartitionStart.
                return this.RazdelSelfVariable;
            }
            return MirevelDeviceModelConst.GetPartitionStart(this.Typ);
        }

        /// <summary>
        /// Applies a partition number the device reports for itself, as SetDevices does with the
        /// first RS485 entry. Only a matching type code on a Mirag_GE_iX_01 changes anything, and
        /// only the values 0 and 1 are taken; any other value keeps the current offset.
        /// </summary>
        public void PartiteSetSelfNumber(MirevelDeviceTyp devCode, int devRazdel)
        {
           if (devCode != this.Typ)
                return;

            if (this.Typ == MirevelDeviceTyp.Mirag_GE_iX_01)
            {
                if (devRazdel == 0)
                {
                    this.RazdelSelfVariable = 0;
                }

                if (devRazdel == 1)
                {
                    this.RazdelSelfVariable = 1;
                }
            }
        }

        /// <summary>
        /// Returns null when the device has no loop block; the index is not range-checked here.
        /// </summary>
        public DeviceBlockShl ShlCommonBlockGet(int index)
        {
            DeviceBlockShl SelectedBlockShl = null;
            if (this.Config.BlockShls != null)
            {
                SelectedBlockShl = this.Config.BlockShls.Shls[index];
            }
            return SelectedBlockShl;
        }

        public void ShlCommonBlockSetDirty(bool isDirty)
        {
            if (this.Config.BlockShls != null)
            {
                this.Config.BlockShls.IsDirty = isDirty;
            }
        }

        /// <summary>
        /// Label for a loop type, checked in this order. A loop of type None marked as KTS, water
        /// or gas gets that detailed label. The four listed types show a plain guard-input label
        /// for None, and the next listed types show a fire label for FirePcn. Every other loop
        /// shows its type's own text.
        /// </summary>
        public string TypStrGet(int index)
        {
            DeviceBlockShl commonBlockShl = this.ShlCommonBlockGet(index);

            if (commonBlockShl.Typ == MirevelShlTyp.None && commonBlockShl.IsMark_Kts)
            {
                return Attributes.ToText(MirevelShlTypDetailed.Kts);
            }

            if (commonBlockShl.Typ == MirevelShlTyp.None && commonBlockShl.IsMark_Water)
            {
                return Attributes.ToText(MirevelShlTypDetailed.WaterLeaks);
            }

            if (commonBlockShl.Typ == MirevelShlTyp.None && commonBlockShl.IsMark_Gas)
            {
                return Attributes.ToText(MirevelShlTypDetailed.GasLeaks);
            }

            if ((this.Typ == MirevelDeviceTyp.Mirag_T4_02 || this.Typ == MirevelDeviceTyp.Mirag_T4_03 || this.Typ == MirevelDeviceTyp.Mirag_T4_04 || this.Typ == MirevelDeviceTyp.STEMAX_RX410) && commonBlockShl.Typ == MirevelShlTyp.None)
            {
                return "Охранный вход";
            }

            if ((this.Typ == MirevelDeviceTyp.STEMAX_SX400 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX410 ||
                this.Typ == MirevelDeviceTyp.Mirag_S4 ||
                this.Typ == MirevelDeviceTyp.LiviSmartHub ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX810 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX812 ||
                this.Typ == MirevelDeviceTyp.STEMAX_SX820
               ) && commonBlockShl.Typ == MirevelShlTyp.FirePcn)
            {
                return "Пожарный ";
            }

            return Attributes.ToText(commonBlockShl.Typ);
        }

        /// <summary>
        /// The same four types as in TypStrGet show the guard-input label when no detailed override
        /// is set; otherwise the override's text is returned.
        /// </summary>
        public string TypDetailedStrGet(int index)
        {
            DeviceBlockShl commonBlockShl = this.ShlCommonBlockGet(index);

            if ((this.Typ == MirevelDeviceTyp.Mirag_T4_02 || this.Typ == MirevelDeviceTyp.Mirag_T4_03 || this.Typ == MirevelDeviceTyp.Mirag_T4_04 || this.Typ == MirevelDeviceTyp.STEMAX_RX410) && commonBlockShl.TypDetailedOverride == MirevelShlTypDetailed.Unknow)
            {
                return "Охранный вход";
            }
            return Attributes.ToText(commonBlockShl.TypDetailedOverride);
        }
        
        /// <summary>
        /// Builds a 255-slot map of the loop indexes taken in one partition. Partition 0 also
        /// includes the root's own loops, and every child in the partition adds the range of its
        /// loop block.
        /// </summary>
        public bool[] GetShlsUsed(int razdel)
        {
            bool[] shlsUsed = new bool[255];

            if (razdel == 0)
            {
                this.GetShlsUsed(this, ref shlsUsed);
            }

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Razdel == razdel)
                {
                    this.GetShlsUsed(modelChild, ref shlsUsed);
                }
            }
            return shlsUsed;
        }

        /// <summary>
        /// Marks count slots from the block's start index; for example, Index 8 with 4 loops marks
        /// 8 to 11. A model without a loop block adds nothing.
        /// </summary>
        private void GetShlsUsed(MirevelDeviceModel model, ref bool[] shlsUsed)
        {
            int count = MirevelDeviceModelConst.GetShlsCount(model.Typ);
            if (model.Config.BlockShls != null)
            {
                for (int i = 0; i < count; i++)
                {
                    shlsUsed[model.Config.BlockShls.Index + i] = true;
                }
            }
        }

        /// <summary>
        /// Gives a new child the lowest start index at which its whole loop count fits into free
        /// slots of its partition's map.
        /// </summary>
        private void SetShlsStartIndex(MirevelDeviceModel modelRcd)
        {
            int razdel = modelRcd.Razdel;

            bool[] shlsUsed = this.GetShlsUsed(razdel);

            int index = 0;
            int count = MirevelDeviceModelConst.GetShlsCount(modelRcd.Typ);
            // Example: slots 0 to 7 and 10 to 11 used, count 4. Index 8 finds a free run of 2 and
            // moves on, index 9 a run of 1, 10 and 11 are used, and index 12 has a run of 4, so 12
            // is chosen.
            for (index = 0; index < 255; index++)
            {
                if (!shlsUsed[index])
                {
                    int sampleLen = 0;
                    for (sampleLen = 0; sampleLen < count; sampleLen++)
                    {
                        // A run that would pass slot 254 is cut short and so rejected, which keeps
                        // every range inside the map.
                        if (index + sampleLen >= 255)
                            break;
                        if (shlsUsed[index + sampleLen])
                            break;
                    }
                    if (sampleLen >= count)
                    {
                        break;
                    }
                }
            }
            // Leaving the loop with an index below 255 means a fitting run was found; the index is
            // stored only if the child has a loop block.
            if (index < 255)
            {
                if (modelRcd.Config.BlockShls != null)
                    modelRcd.Config.BlockShls.Index = (byte)index;
                return;
            }
            // When no run fits, the child gets the last possible start, 255 - count, which
            // overlaps used loops, and an error is traced.
            index = 255 - count;
            if (modelRcd.Config.BlockShls != null)
                modelRcd.Config.BlockShls.Index = (byte)index;
            Program.TraceMod(DebugLevel.Error, "Model", "Ошибка - не найдено свободных индексов для шлейфов нового ПКП ! ");
            return;
        }

        /// <summary>
        /// Returns the text of key slot idx, or empty text for idx at or beyond KEYS_COUNT or for a
        /// device with neither key block. With BlockRcd present, the last KeyToStr argument is 1
        /// for keyboard identification or a touch-keyboard code and 0 otherwise. The BlockKeysMars
        /// path always uses 0.
        /// </summary>
        public string KeyTextGet(int idx)
        {
            string keyStr = "";
            MirevelDeviceConfig config = this.Config;

            if (idx < DeviceBlockKeys.KEYS_COUNT)
            {
                if (config.BlockRcd != null)
                {
                    if (config.BlockRcd.Ident == IdentTyp.Keyboard)
                        keyStr = DallasRomId.KeyToStr(config.BlockKeys.Keys[idx].Buffer, 0, 1);
                    else if (DallasRomId.IsKeyTouchKeyboardCode(config.BlockKeys.Keys[idx].Buffer, this.Typ))
                        keyStr = DallasRomId.KeyToStr(config.BlockKeys.Keys[idx].Buffer, 0, 1);
                    else
                        keyStr = DallasRomId.KeyToStr(config.BlockKeys.Keys[idx].Buffer, 0, 0);
                }
                else if (config.BlockKeysMars != null)
                {
                    keyStr = DallasRomId.KeyToStr(config.BlockKeysMars.Keys[idx].Buffer, 0, 0);
                }
            }

            if (keyStr == "0000000000000000")
            {
                return "";
            }

            return keyStr;
        }

        /// <summary>
        /// Validates user input for key slot idx and stores it through
        /// KeySaveBufferAvoidDuplicates. Each rejection shows an error and leaves the keys
        /// unchanged. The check methods take valChecked by ref and may rewrite it before it is
        /// encoded.
        /// </summary>
        public void KeyTextSet(int idx, string valChecked)
        {
            MirevelDeviceConfig config = this.Config;

            if (config.BlockRcd != null)
            {
                if (this.Typ == MirevelDeviceTyp.Mirag_M8_10 ||
                    this.Typ == MirevelDeviceTyp.Mirag_M8_03 ||
                    this.Typ == MirevelDeviceTyp.Mirag_M8_04 ||
                    this.Typ == MirevelDeviceTyp.Mirag_M8_11 ||
                    this.Typ == MirevelDeviceTyp.Mirag_GE_RX4_01 ||
                    this.Typ == MirevelDeviceTyp.Mirag_GE_RX4_02 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_SX400 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_SX410 ||
                    this.Typ == MirevelDeviceTyp.Mirag_S4 ||
                    this.Typ == MirevelDeviceTyp.LiviSmartHub ||
                    this.Typ == MirevelDeviceTyp.STEMAX_RX410 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_SX810 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_SX812 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_SX820 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_MX810 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_TX440 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_ESP ||
                    this.Typ == MirevelDeviceTyp.STEMAX_MX820 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_MX830 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_MX840 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_FX810 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_FX410 ||
                    this.Typ == MirevelDeviceTyp.STEMAX_FX210 ||
                    this.Typ == MirevelDeviceTyp.Mirag_AXR_01 ||
                    this.Typ == MirevelDeviceTyp.Mirag_AX4_01 ||
                    this.Typ == MirevelDeviceTyp.Mirag_M4_03 ||
                    this.Typ == MirevelDeviceTyp.Mirag_GE_X8_01)
                {
                    // For the listed types, a non-empty entry equal to the keyboard's service code
                    // is refused.
                    if (config.BlockRcd.ServiceCode == valChecked && valChecked != "")
                    {
                        WindowMessageBox.ShowError("Введеный код совпадает с сервисным кодом клавиатуры");
                        return;
                    }
                }

                if (config.BlockRcd.Ident == IdentTyp.Keyboard)
                {
                    // A rejected keyboard code that starts with 0 gets a message about the first
                    // digit; any other failure gets a general one.
                    if (!DallasRomId.CheckPassword(ref valChecked))
                    {
                        if (valChecked[0] == '0')
                        {
                            WindowMessageBox.ShowError("Введен некорректный код, первая цифра должна быть не 0");
                            return;
                        }
                        WindowMessageBox.ShowError("Введен некорректный код");
                        return;
                    }
                }
                else if (!DallasRomId.CheckKey(ref valChecked, this.Typ))
                {
                    if (this.Typ == MirevelDeviceTyp.Mirag_AXR_01 ||
                        this.Typ == MirevelDeviceTyp.Mirag_AX4_01)
                    {
                        WindowMessageBox.ShowError("Введен некорректный ключ, для встроенной клавиатуры код должен быть четырехзначным и состоять из цифр 1,2,3,4.");
                    }
                    else
                    {
                        WindowMessageBox.ShowError("Введен некорректный ключ");
                    }
                    return;
                }

                // Encoding mode 1 is used for keyboard identification and for text recognised as a
                // touch-keyboard code, and mode 0 for other keys, matching the choice made in
                // KeyTextGet.
                if (config.BlockRcd.Ident == IdentTyp.Keyboard)
                {
                    this.KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 1));
                }
                else if (DallasRomId.IsKeyTouchKeyboardString(valChecked, this.Typ))
                {
                    this.KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 1));
                }
                else
                {
                    this.KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 0));
                }
            }
            else if (config.BlockKeysMars != null)
            {
                // Devices with BlockKeysMars but no BlockRcd accept only key text, always encoded
                // in mode 0.
                if (!DallasRomId.CheckKey(ref valChecked, this.Typ))
                {
                    WindowMessageBox.ShowError("Введен некорректный ключ");
                    return;
                }
                this.KeySaveBufferAvoidDuplicates(idx, DallasRomId.TextToKey(valChecked, 0));
            }
        }

        /// <summary>
        /// Stores keyBytes in slot idx unless another slot within GetKeysCount(Typ) already holds
        /// the same bytes. Slots whose buffer equals a freshly allocated 8-byte array count as
        /// empty and are skipped. The duplicate message names the other slot by its 1-based number.
        /// </summary>
        public void KeySaveBufferAvoidDuplicates(int idx, byte[] keyBytes)
        {
            byte[] bufferClear = new byte[8];
            DeviceBlockKeysMars blockMars = this.Config.BlockKeysMars;
            // When BlockKeysMars exists it is the only block touched, and BlockKeys is not
            // consulted.
            if (blockMars != null)
            {
                int countValid = MirevelDeviceModelConst.GetKeysCount(this.Typ);
                int existIndex = -1;
                for (int i = 0; i < countValid; i++)
                {
                    if (i != idx)
                    {
                        if (!Mem.Compare(blockMars.Keys[i].Buffer, bufferClear))
                        {
                            if (Mem.Compare(blockMars.Keys[i].Buffer, keyBytes))
                            {
                                existIndex = i;
                                break;
                            }
                        }
                    }
                }
                // The slot is written, and the block marked dirty, only when the bytes differ from
                // what it already holds.
                if (existIndex == -1)
                {
                    if (!Mem.Compare(blockMars.Keys[idx].Buffer, keyBytes))
                    {
                        blockMars.Keys[idx].Buffer = keyBytes;
                        blockMars.IsDirty = true;
                    }
                }
                else
                {
                    WindowMessageBox.ShowError("Дубликат ключа не допускается, этот ключ уже записан в ячейке " + (existIndex + 1).ToString() + " базы электронных ключей");
                }
                return;
            }

            DeviceBlockKeys blockKeys = this.Config.BlockKeys;
            if (blockKeys != null)
            {
                int countValid = MirevelDeviceModelConst.GetKeysCount(this.Typ);
                for (int i = 0; i < countValid; i++)
                {
                    if (i != idx)
                    {
                        if (!Mem.Compare(blockKeys.Keys[i].Buffer, bufferClear))
                        {
                            if (Mem.Compare(blockKeys.Keys[i].Buffer, keyBytes))
                            {
                                WindowMessageBox.ShowError("Дубликат ключа не допускается, этот ключ уже записан в ячейке " + (i + 1).ToString() + " базы электронных ключей");
                                return;
                            }
                        }
                    }
                }
                // Unlike the BlockKeysMars path, this write is guarded by idx < KEYS_COUNT.
                if (idx < DeviceBlockKeys.KEYS_COUNT)
                {
                    if (!Mem.Compare(blockKeys.Keys[idx].Buffer, keyBytes))
                    {
                        blockKeys.Keys[idx].Buffer = keyBytes;
                        blockKeys.IsDirty = true;
                    }
                }
            }
        }

        public int KeyGetCountEx()
        {
            return MirevelDeviceModelConst.GetKeysCount(this.Typ);
        }

        /// <summary>
        /// Version label padded with one space on each side so it can be joined into other text;
        /// empty when Hi, Lo, Lit and Base are all zero.
        /// </summary>
        public string VersionTextGet()
        {
            DeviceBlockVersion versionBlock = this.Config.BlockVersion;
            if (versionBlock.Hi == 0 && 
                versionBlock.Lo == 0 &&
                versionBlock.Lit == 0 &&
                versionBlock.Base == 0)
            {
                return "";
            }
            MirevelDeviceVersion devCurVer = new MirevelDeviceVersion(versionBlock.TypDevice, versionBlock.Hi, versionBlock.Lo, versionBlock.Lit, versionBlock.Base, versionBlock.HwRev, versionBlock.SwRev);
            return " v" + devCurVer.ToStringCompact() + " ";
        }

        /// <summary>
        /// Sums up enabled tasks by state, with 1-based display numbers from TaskIndex. TaskError 1
        /// means OK, a negative TaskError an error, an active task is running, and anything else is
        /// queued. Example: index 0 with TaskError 1, index 2 with -1 and index 3 active with 0
        /// give " Задачи: 1-ОК 3-ошибка 4-выполняется ". With no enabled task the result is empty.
        /// </summary>
        public string TasksTextGet()
        {
            bool isTasksEnabled = false;
            string taskOkNums = "";
            string taskErrNums = "";
            string taskQueueNums = "";
            string taskActiveNums = "";
            string comment = "";
            foreach (MirevelDeviceTask task in this.TaskCollOrdered)
            {
                if (task.TaskIsEnabled)
                {
                    isTasksEnabled = true;
                    if (task.TaskError == 1)
                    {
                        if (taskOkNums != "")
                        {
                            taskOkNums += ",";
                        }
                        taskOkNums += (task.TaskIndex + 1).ToString();
                    }
                    else if (task.TaskError < 0)
                    {
                        if (taskErrNums != "")
                        {
                            taskErrNums += ",";
                        }
                        taskErrNums += (task.TaskIndex + 1).ToString();
                    }
                    else if (task.TaskActiveState != MirevelDeviceTaskActiveState.NotActive)
                    {
                        if (taskActiveNums != "")
                        {
                            taskActiveNums += ",";
                        }
                        taskActiveNums += (task.TaskIndex + 1).ToString();
                    }
                    else
                    {
                        if (taskQueueNums != "")
                        {
                            taskQueueNums += ",";
                        }
                        taskQueueNums += (task.TaskIndex + 1).ToString();
                    }
                }
            }
            if (isTasksEnabled)
            {
                comment += " Задачи: ";
                if (taskOkNums != "")
                {
                    comment += taskOkNums;
                    comment += "-ОК ";
                }
                if (taskErrNums != "")
                {
                    comment += taskErrNums;
                    comment += "-ошибка ";
                }
                if (taskQueueNums != "")
                {
                    comment += taskQueueNums;
                    comment += "-в очереди ";
                }
                if (taskActiveNums != "")
                {
                    comment += taskActiveNums;
                    comment += "-выполняется ";
                }
            }
            return comment;
        }

        /// <summary>
        /// Writes the same device list into the RS485 table of the root and of each direct child,
        /// so every table lists the root first and then the children in Devices order.
        /// </summary>
        public void SetRs485()
        {
            this.SetRs485(this);
            foreach (MirevelDeviceModel modelRcd in this.Devices)
            {
                this.SetRs485(modelRcd);
            }
        }

        /// <summary>
        /// Syncs the RS485 table of model with this root's device list: slot 0 gets the root, the
        /// next slots get the children, and the rest are cleared. Each field is written, and the
        /// block marked dirty, only when it differs, so an unchanged list leaves the block clean.
        /// </summary>
        private void SetRs485(MirevelDeviceModel model)
        {
            if (model == null || model.Config.BlockRs485 == null)
                return;

            int index = 0;
            DeviceBlockRs485Device[] rs485blockDevices = model.Config.BlockRs485.Devices;
            // Partitions are stored shifted by the offset from PartiteGetSelfNumber, and
            // SetDevices subtracts it again when reading, so the two match. Example: with offset
            // 1, child partition 2 is stored as 3.
            int PartitionStart = this.PartiteGetSelfNumber();
            byte ownAdd = (byte)this.Addr;
            byte ownRzd = (byte)(this.Razdel + PartitionStart);
            byte ownMaster = this.IsMaster ? (byte)1 : (byte)0;
            MirevelDeviceTyp ownCode = this.Typ;
            if (rs485blockDevices[index].Adr != ownAdd) { rs485blockDevices[index].Adr = ownAdd; model.Config.BlockRs485.IsDirty = true; }
            if (rs485blockDevices[index].Razdel != ownRzd) { rs485blockDevices[index].Razdel = ownRzd; model.Config.BlockRs485.IsDirty = true; }
            if (rs485blockDevices[index].Master != ownMaster) { rs485blockDevices[index].Master = ownMaster; model.Config.BlockRs485.IsDirty = true; }
            if (rs485blockDevices[index].Code != ownCode) { rs485blockDevices[index].Code = ownCode; model.Config.BlockRs485.IsDirty = true; }

            index++;
            // At most DEVICES_COUNT - 1 children fit after the root's slot; any later ones are
            // left out of the table.
            foreach (MirevelDeviceModel modelRcd in this.Devices)
            {
                if (index >= DeviceBlockRs485.DEVICES_COUNT)
                    break;

                ownAdd = (byte)modelRcd.Addr;
                ownRzd = (byte)(modelRcd.Razdel + PartitionStart);
                ownMaster = modelRcd.IsMaster ? (byte)1 : (byte)0;
                ownCode = modelRcd.Typ;
                if (rs485blockDevices[index].Adr != ownAdd) { rs485blockDevices[index].Adr = ownAdd; model.Config.BlockRs485.IsDirty = true; }
                if (rs485blockDevices[index].Razdel != ownRzd) { rs485blockDevices[index].Razdel = ownRzd; model.Config.BlockRs485.IsDirty = true; }
                if (rs485blockDevices[index].Master != ownMaster) { rs485blockDevices[index].Master = ownMaster; model.Config.BlockRs485.IsDirty = true; }
                if (rs485blockDevices[index].Code != ownCode) { rs485blockDevices[index].Code = ownCode; model.Config.BlockRs485.IsDirty = true; }

                index++;
            }

            // Trailing slots get address 0, partition 0, master 0 and type Unknow, the all-empty
            // entry at which SetDevices stops reading.
            for (; index < DeviceBlockRs485.DEVICES_COUNT; index++)
            {
                ownAdd = 0;
                ownRzd = 0;
                ownMaster = 0;
                ownCode = MirevelDeviceTyp.Unknow;
                if (rs485blockDevices[index].Adr != ownAdd) { rs485blockDevices[index].Adr = ownAdd; model.Config.BlockRs485.IsDirty = true; }
                if (rs485blockDevices[index].Razdel != ownRzd) { rs485blockDevices[index].Razdel = ownRzd; model.Config.BlockRs485.IsDirty = true; }
                if (rs485blockDevices[index].Master != ownMaster) { rs485blockDevices[index].Master = ownMaster; model.Config.BlockRs485.IsDirty = true; }
                if (rs485blockDevices[index].Code != ownCode) { rs485blockDevices[index].Code = ownCode; model.Config.BlockRs485.IsDirty = true; }
            }
        }

        /// <summary>
        /// Rebuilds Devices from the root's RS485 table, the reverse of SetRs485. Children are
        /// cleared and recreated through AddRazdel and AddRcd in rebuild mode, so the tree display
        /// state is kept. Only their KeyOwners are carried over, matched by partition and address;
        /// every other child setting starts fresh.
        /// </summary>
        public void SetDevices()
        {
            if (this.Config.BlockRs485 == null)
                return;

            // Key owners are saved before Devices is cleared, because the recreated children start
            // with fresh arrays.
            ObservableCollection<DeviceDataSafe> keysOwnersArr = new ObservableCollection<DeviceDataSafe>();
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                keysOwnersArr.Add(new DeviceDataSafe(modelChild.Razdel, modelChild.Addr, modelChild.KeyOwners));
            }
            this.Devices.Clear();

            DeviceBlockRs485Device[] rs485blockDevices = this.Config.BlockRs485.Devices;

            for (int index = 0; index < DeviceBlockRs485.DEVICES_COUNT; index++)
            {
                int tryAdd = rs485blockDevices[index].Adr;
                int tryRzd = rs485blockDevices[index].Razdel;
                int tryMst = rs485blockDevices[index].Master;
                MirevelDeviceTyp tryCod = rs485blockDevices[index].Code;

                if (tryAdd == 0 && tryRzd == 0 && tryMst == 0 && tryCod == MirevelDeviceTyp.Unknow) // Нет подключенных
                {
                    break;
                }

                // SetRs485 writes the root into slot 0, so an address-0 first entry is taken as
                // the device itself, and its partition updates the offset before the offset is
                // used below.
                if (index == 0 && tryAdd == 0)
                {
                    PartiteSetSelfNumber(tryCod, tryRzd);
                }
                // Пока МИРАЖ-M8-10 регистрирует только один СКП, получается разделы 0-7 участвуют в адресации внутренних и все равно 8-15 становятся видимыми
                // Для всех остальных приборов (ГЕ-Х8-01) предполагается регистрация до 16 СКП, ремап не требуется
                if (tryRzd != 255)  
                {
                    // Example: with offset 1, a stored partition 3 becomes 2; the value 255 is
                    // left unshifted.
                    tryRzd -= this.PartiteGetSelfNumber();
                }

                // An entry at address 0 and partition 0 after shifting is the device itself and
                // gets no child model.
                if (tryAdd == 0 && tryRzd == 0)
                {
                    continue;
                }

                MirevelDeviceModel modelParent = null;
                // Partition 0 belongs to the root. For any other partition the first child already
                // rebuilt in it is looked up, so table order decides which device creates the
                // partition.
                if (tryRzd == 0)
                {
                    modelParent = this;
                }
                else
                {
                    foreach (MirevelDeviceModel modelChild in this.Devices)
                    {
                        if (modelChild.Razdel == tryRzd)
                        {
                            modelParent = modelChild;
                            break;
                        }
                    }
                }

                // With no child yet in this partition, the device becomes its first entry through
                // AddRazdel. IsMaster is then taken from the table, because AddRazdel always sets
                // it to true.
                if (modelParent == null)
                {
                    MirevelDeviceModel modelCreate = this.AddRazdel(tryCod, tryRzd, tryAdd, true);
                    if (modelCreate != null)
                    {
                        modelCreate.IsMaster = tryMst == 0 ? false : true;
                        foreach (DeviceDataSafe devOwner in keysOwnersArr)
                        {
                            if (devOwner.Razdel == tryRzd && devOwner.Addr == tryAdd)
                            {
                                modelCreate.KeyOwners = devOwner.KeyOwners;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    MirevelDeviceModel modelExist = null;
                    // The address is looked up across all children, not just this partition; a
                    // second entry with an address already present is only traced and skipped.
                    foreach (MirevelDeviceModel modelChild in this.Devices)
                    {
                        if (modelChild.Addr == tryAdd)
                        {
                            modelExist = modelChild;
                            break;
                        }
                    }
                    if (modelExist == null)
                    {
                        MirevelDeviceModel modelCreate = this.AddRcd(tryCod, tryRzd, tryAdd, tryMst == 0 ? false : true, true);
                        if (modelCreate != null)
                        {
                            foreach (DeviceDataSafe devOwner in keysOwnersArr)
                            {
                                if (devOwner.Razdel == tryRzd && devOwner.Addr == tryAdd)
                                {
                                    modelCreate.KeyOwners = devOwner.KeyOwners;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Program.TraceMod(DebugLevel.Error, "App", "SetDevices - ошибка, найдено устройство с одинаковым адресом! ");
                    }
                }
            }
        }

        public void SetRelays()
        {
        }

        public void RazdelsRefill()
        {
            for (int razdel = 1; razdel < 16; razdel++)
            {
            }
        }

        public void SetPartite2()
        {
        }

        public void CheckTimeEntries()
        {
        }

        /// <summary>
        /// Marks the loop block dirty only when the pause flag really changes; BlockShls must exist
        /// and shl must be in range.
        /// </summary>
        private void SetShlsPauseAttribute(int shl, bool val)
        {
            if (this.Config.BlockShls.Shls[shl].Pause != val)
            {
                this.Config.BlockShls.Shls[shl].Pause = val;
                this.Config.BlockShls.IsDirty = true;
            }
        }

        /// <summary>
        /// Keeps the pause flags of the first 10 loops, and the loop block's entry time, in step
        /// with the BlockRcd settings. Runs only when BlockRcd, BlockShls and BlockIns all exist.
        /// </summary>
        public void CheckShlsTimeEntryAndPauseFlag()
        {
            if (this.Config.BlockRcd != null && this.Config.BlockShls != null && this.Config.BlockIns != null)
            {
                // When the device is not a slave and TimeOn is non-zero, a loop pauses exactly
                // when its input tactic is Guard, and TimeOn is copied into TimeEntry. Example:
                // TimeOn 30 with inputs 0 and 3 on Guard pauses loops 0 and 3 and sets TimeEntry
                // to 30.
                if (this.Config.BlockRcd.SlaveMode == 0 && this.Config.BlockRcd.TimeOn != 0)
                {
                    for (int shl = 0; shl < 10; shl++)
                    {
                        if (this.Config.BlockIns.Ins[shl].InTactic == InputTactic.Guard)
                        {
                            SetShlsPauseAttribute(shl, true);
                        }
                        else
                        {
                            SetShlsPauseAttribute(shl, false);
                        }
                    }
                    if (this.Config.BlockRcd.TimeOn != this.Config.BlockShls.TimeEntry)
                    {
                        this.Config.BlockShls.TimeEntry = this.Config.BlockRcd.TimeOn;
                        this.Config.BlockShls.IsDirty = true;
                    }
                }
                else
                {
                    // Otherwise all ten pause flags are cleared and TimeEntry is left as it was.
                    for (int shl = 0; shl < 10; shl++)
                    {
                        SetShlsPauseAttribute(shl, false);
                    }
                }
            }
        }

        /// <summary>
        /// Copies settings from a template model after checking that the template kind, device type
        /// and structure version all match; any mismatch shows an error and changes nothing. A
        /// block is replaced by the template's block object only when both models have it, so a
        /// block missing on either side stays as it was. No block is marked dirty here.
        /// </summary>
        public void ApplyTemplate(MirevelDeviceModel modelTemplate, DeviceTreeItemTyp templateTyp)
        {
            if (modelTemplate.TemplateTyp != templateTyp)
            {
                WindowMessageBox.ShowError("Ошибка шаблона, несоответствие типа шаблона.");
                return;
            }
            if (modelTemplate.Typ != this.Typ)
            {
                WindowMessageBox.ShowError("Ошибка шаблона, несоответствие типа устройства.");
                return;
            }
            if (modelTemplate.StructureVersion != this.StructureVersion)
            {
                WindowMessageBox.ShowError("Ошибка шаблона, несоответствие версии шаблона.");
                return;
            }

            // Device-level templates cover two families: Sibir_100 with its tactic, key,
            // telemetry, track and calibration blocks, and the three Mirag_DT types with a larger
            // block set. Any other type passes the checks, but nothing is copied.
            if (templateTyp == DeviceTreeItemTyp.Sti)
            {
                if (this.Typ == MirevelDeviceTyp.Sibir_100)
                {
                    if (this.Config.BlockSibTactic != null && modelTemplate.Config.BlockSibTactic != null)
                        this.Config.BlockSibTactic = modelTemplate.Config.BlockSibTactic;
                    if (this.Config.BlockKeysMars != null && modelTemplate.Config.BlockKeysMars != null)
                        this.Config.BlockKeysMars = modelTemplate.Config.BlockKeysMars;
                    // KeyOwners is assigned without the null check used for the blocks.
                    this.KeyOwners = modelTemplate.KeyOwners;
                    if (this.Config.BlockSibTelem != null && modelTemplate.Config.BlockSibTelem != null)
                        this.Config.BlockSibTelem = modelTemplate.Config.BlockSibTelem;
                    if (this.Config.BlockSibTrack != null && modelTemplate.Config.BlockSibTrack != null)
                        this.Config.BlockSibTrack = modelTemplate.Config.BlockSibTrack;
                    if (this.Config.BlockSibCalib_0_0 != null && modelTemplate.Config.BlockSibCalib_0_0 != null)
                        this.Config.BlockSibCalib_0_0 = modelTemplate.Config.BlockSibCalib_0_0;
                    if (this.Config.BlockSibCalib_0_1 != null && modelTemplate.Config.BlockSibCalib_0_1 != null)
                        this.Config.BlockSibCalib_0_1 = modelTemplate.Config.BlockSibCalib_0_1;
                    if (this.Config.BlockSibCalib_0_2 != null && modelTemplate.Config.BlockSibCalib_0_2 != null)
                        this.Config.BlockSibCalib_0_2 = modelTemplate.Config.BlockSibCalib_0_2;
                    if (this.Config.BlockSibCalib_0_3 != null && modelTemplate.Config.BlockSibCalib_0_3 != null)
                        this.Config.BlockSibCalib_0_3 = modelTemplate.Config.BlockSibCalib_0_3;
                    if (this.Config.BlockSibCalib_1_0 != null && modelTemplate.Config.BlockSibCalib_1_0 != null)
                        this.Config.BlockSibCalib_1_0 = modelTemplate.Config.BlockSibCalib_1_0;
                    if (this.Config.BlockSibCalib_1_1 != null && modelTemplate.Config.BlockSibCalib_1_1 != null)
                        this.Config.BlockSibCalib_1_1 = modelTemplate.Config.BlockSibCalib_1_1;
                    if (this.Config.BlockSibCalib_1_2 != null && modelTemplate.Config.BlockSibCalib_1_2 != null)
                        this.Config.BlockSibCalib_1_2 = modelTemplate.Config.BlockSibCalib_1_2;
                    if (this.Config.BlockSibCalib_1_3 != null && modelTemplate.Config.BlockSibCalib_1_3 != null)
                        this.Config.BlockSibCalib_1_3 = modelTemplate.Config.BlockSibCalib_1_3;
                    if (this.Config.BlockSibCalib_2_0 != null && modelTemplate.Config.BlockSibCalib_2_0 != null)
                        this.Config.BlockSibCalib_2_0 = modelTemplate.Config.BlockSibCalib_2_0;
                    if (this.Config.BlockSibCalib_2_1 != null && modelTemplate.Config.BlockSibCalib_2_1 != null)
                        this.Config.BlockSibCalib_2_1 = modelTemplate.Config.BlockSibCalib_2_1;
                    if (this.Config.BlockSibCalib_2_2 != null && modelTemplate.Config.BlockSibCalib_2_2 != null)
                        this.Config.BlockSibCalib_2_2 = modelTemplate.Config.BlockSibCalib_2_2;
                    if (this.Config.BlockSibCalib_2_3 != null && modelTemplate.Config.BlockSibCalib_2_3 != null)
                        this.Config.BlockSibCalib_2_3 = modelTemplate.Config.BlockSibCalib_2_3;
                    if (this.Config.BlockSibCalib_3_0 != null && modelTemplate.Config.BlockSibCalib_3_0 != null)
                        this.Config.BlockSibCalib_3_0 = modelTemplate.Config.BlockSibCalib_3_0;
                    if (this.Config.BlockSibCalib_3_1 != null && modelTemplate.Config.BlockSibCalib_3_1 != null)
                        this.Config.BlockSibCalib_3_1 = modelTemplate.Config.BlockSibCalib_3_1;
                    if (this.Config.BlockSibCalib_3_2 != null && modelTemplate.Config.BlockSibCalib_3_2 != null)
                        this.Config.BlockSibCalib_3_2 = modelTemplate.Config.BlockSibCalib_3_2;
                    if (this.Config.BlockSibCalib_3_3 != null && modelTemplate.Config.BlockSibCalib_3_3 != null)
                        this.Config.BlockSibCalib_3_3 = modelTemplate.Config.BlockSibCalib_3_3;
                    if (this.Config.BlockSibCalib_4_0 != null && modelTemplate.Config.BlockSibCalib_4_0 != null)
                        this.Config.BlockSibCalib_4_0 = modelTemplate.Config.BlockSibCalib_4_0;
                    if (this.Config.BlockSibCalib_4_1 != null && modelTemplate.Config.BlockSibCalib_4_1 != null)
                        this.Config.BlockSibCalib_4_1 = modelTemplate.Config.BlockSibCalib_4_1;
                    if (this.Config.BlockSibCalib_4_2 != null && modelTemplate.Config.BlockSibCalib_4_2 != null)
                        this.Config.BlockSibCalib_4_2 = modelTemplate.Config.BlockSibCalib_4_2;
                    if (this.Config.BlockSibCalib_4_3 != null && modelTemplate.Config.BlockSibCalib_4_3 != null)
                        this.Config.BlockSibCalib_4_3 = modelTemplate.Config.BlockSibCalib_4_3;
                }
                else if (this.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                         this.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                         this.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    if (this.Config.BlockSti != null && modelTemplate.Config.BlockSti != null)
                        this.Config.BlockSti = modelTemplate.Config.BlockSti;
                    if (this.Config.BlockRcd != null && modelTemplate.Config.BlockRcd != null)
                        this.Config.BlockRcd = modelTemplate.Config.BlockRcd;
                    // The loop start index is kept from this model, because it places the loops in
                    // the partition's shared map and is not taken from the template.
                    if (this.Config.BlockShls != null && modelTemplate.Config.BlockShls != null)
                    {
                        byte shlIndexSave = this.Config.BlockShls.Index;
                        this.Config.BlockShls = modelTemplate.Config.BlockShls;
                        this.Config.BlockShls.Index = shlIndexSave;
                    }
                    if (this.Config.BlockMi != null && modelTemplate.Config.BlockMi != null)
                        this.Config.BlockMi = modelTemplate.Config.BlockMi;
                    if (this.Config.BlockDns != null && modelTemplate.Config.BlockDns != null)
                        this.Config.BlockDns = modelTemplate.Config.BlockDns;
                    if (this.Config.BlockData != null && modelTemplate.Config.BlockData != null)
                        this.Config.BlockData = modelTemplate.Config.BlockData;
                    if (this.Config.BlockSms != null && modelTemplate.Config.BlockSms != null)
                        this.Config.BlockSms = modelTemplate.Config.BlockSms;
                    if (this.Config.BlockKeys != null && modelTemplate.Config.BlockKeys != null)
                        this.Config.BlockKeys = modelTemplate.Config.BlockKeys;
                    this.KeyOwners = modelTemplate.KeyOwners;
                    if (this.Config.BlockTamper != null && modelTemplate.Config.BlockTamper != null)
                        this.Config.BlockTamper = modelTemplate.Config.BlockTamper;
                    if (this.Config.BlockSibTelem2Channels != null && modelTemplate.Config.BlockSibTelem2Channels != null)
                        this.Config.BlockSibTelem2Channels = modelTemplate.Config.BlockSibTelem2Channels;
                    if (this.Config.BlockSibTelem2 != null && modelTemplate.Config.BlockSibTelem2 != null)
                        this.Config.BlockSibTelem2 = modelTemplate.Config.BlockSibTelem2;
                    if (this.Config.BlockSibTelemEvents != null && modelTemplate.Config.BlockSibTelemEvents != null)
                        this.Config.BlockSibTelemEvents = modelTemplate.Config.BlockSibTelemEvents;
                    if (this.Config.BlockSibTrack2 != null && modelTemplate.Config.BlockSibTrack2 != null)
                        this.Config.BlockSibTrack2 = modelTemplate.Config.BlockSibTrack2;
                    if (this.Config.BlockSibLls != null && modelTemplate.Config.BlockSibLls != null)
                        this.Config.BlockSibLls = modelTemplate.Config.BlockSibLls;
                    if (this.Config.BlockIns != null && modelTemplate.Config.BlockIns != null)
                        this.Config.BlockIns = modelTemplate.Config.BlockIns;
                    if (this.Config.BlockOutputs != null && modelTemplate.Config.BlockOutputs != null)
                        this.Config.BlockOutputs = modelTemplate.Config.BlockOutputs;
                    if (this.Config.BlockEgts != null && modelTemplate.Config.BlockEgts != null)
                        this.Config.BlockEgts = modelTemplate.Config.BlockEgts;
                    if (this.Config.BlockDallas != null && modelTemplate.Config.BlockDallas != null)
                        this.Config.BlockDallas = modelTemplate.Config.BlockDallas;
                    if (this.Config.BlockBluetooth != null && modelTemplate.Config.BlockBluetooth != null)
                        this.Config.BlockBluetooth = modelTemplate.Config.BlockBluetooth;
                    if (this.Config.BlockCanlog != null && modelTemplate.Config.BlockCanlog != null)
                        this.Config.BlockCanlog = modelTemplate.Config.BlockCanlog;
                    if (this.Config.BlockCan != null && modelTemplate.Config.BlockCan != null)
                        this.Config.BlockCan = modelTemplate.Config.BlockCan;
                    if (this.Config.BlockSibCalib2_0 != null && modelTemplate.Config.BlockSibCalib2_0 != null)
                        this.Config.BlockSibCalib2_0 = modelTemplate.Config.BlockSibCalib2_0;
                    if (this.Config.BlockSibCalib2_1 != null && modelTemplate.Config.BlockSibCalib2_1 != null)
                        this.Config.BlockSibCalib2_1 = modelTemplate.Config.BlockSibCalib2_1;
                    if (this.Config.BlockSibCalib2_2 != null && modelTemplate.Config.BlockSibCalib2_2 != null)
                        this.Config.BlockSibCalib2_2 = modelTemplate.Config.BlockSibCalib2_2;
                    if (this.Config.BlockSibCalib2_3 != null && modelTemplate.Config.BlockSibCalib2_3 != null)
                        this.Config.BlockSibCalib2_3 = modelTemplate.Config.BlockSibCalib2_3;
                    if (this.Config.BlockSibCalib2_4 != null && modelTemplate.Config.BlockSibCalib2_4 != null)
                        this.Config.BlockSibCalib2_4 = modelTemplate.Config.BlockSibCalib2_4;
                    if (this.Config.BlockSibCalib2_5 != null && modelTemplate.Config.BlockSibCalib2_5 != null)
                        this.Config.BlockSibCalib2_5 = modelTemplate.Config.BlockSibCalib2_5;
                    if (this.Config.BlockSibCalib2_6 != null && modelTemplate.Config.BlockSibCalib2_6 != null)
                        this.Config.BlockSibCalib2_6 = modelTemplate.Config.BlockSibCalib2_6;
                    if (this.Config.BlockSibCalib2_7 != null && modelTemplate.Config.BlockSibCalib2_7 != null)
                        this.Config.BlockSibCalib2_7 = modelTemplate.Config.BlockSibCalib2_7;
                    if (this.Config.BlockSibCalib2_8 != null && modelTemplate.Config.BlockSibCalib2_8 != null)
                        this.Config.BlockSibCalib2_8 = modelTemplate.Config.BlockSibCalib2_8;
                    if (this.Config.BlockSibCalib2_9 != null && modelTemplate.Config.BlockSibCalib2_9 != null)
                        this.Config.BlockSibCalib2_9 = modelTemplate.Config.BlockSibCalib2_9;
                }
            }
            else if (templateTyp == DeviceTreeItemTyp.Razdel || templateTyp == DeviceTreeItemTyp.Rcd)
            {
            }
            else if (templateTyp == DeviceTreeItemTyp.Module)
            {
                // Module templates copy only BlockMiMars.
                if (this.Config.BlockMiMars != null && modelTemplate.Config.BlockMiMars != null)
                    this.Config.BlockMiMars = modelTemplate.Config.BlockMiMars;
            }
            else
            {
                WindowMessageBox.ShowError("Ошибка шаблона, не поддерживается тип.");
            }
        }

        /// <summary>
        /// Restores what the XML does not carry after a load: block upgrades and version info, the
        /// task lists, Diag for the whole tree, tree state, and each child's DeviceSti link and
        /// blocks. Returns true if a block of the model or of a direct child was upgraded, so the
        /// caller can tell the loaded data changed.
        /// </summary>
        public bool ProcessAfterDeserialize()
        {
            bool isDirtyAfter = false;
            // Внимание! Не переносить метод в converter !
            if (this.CheckBlocksAfterDeserialize())
            {
                isDirtyAfter = true;
            }
            this.CheckTasksAfterDeserialize();
            this.CheckDiagAfterDeserialize();
            this.CheckKeyOwnersAfterDeserialize();
            if (this.TreeStructure != null)
            {
                this.TreeStructure.CheckAfterDeserialize();
            }

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                // DeviceSti is XmlIgnore'd, so the back link has to be set again on every load.
                modelChild.DeviceSti = this;
                if (modelChild.CheckBlocksAfterDeserialize())
                {
                    isDirtyAfter = true;
                }
            }
            return isDirtyAfter;
        }

        /// <summary>
        /// Types that may sit in a partition but may not be its master; IsForbiddenRazdelMasterTyp
        /// checks the children against this list.
        /// </summary>
        public static bool IsForbiddenRazdelTyp(MirevelDeviceTyp typ)
        {
            if (typ == MirevelDeviceTyp.SMKU_02_Prof)
                return true;
            if (typ == MirevelDeviceTyp.Mirag_KD_04)
                return true;
            if (typ == MirevelDeviceTyp.Mirag_TR_433L)
                return true;
            if (typ == MirevelDeviceTyp.Stemax_TR_Pyronix)
                return true;
            if (typ == MirevelDeviceTyp.Stemax_TR_Astra)
                return true;
            if (typ == MirevelDeviceTyp.Stemax_RZE_Livi)
                return true;
            if (typ == MirevelDeviceTyp.Stemax_UPS122)
                return true;
            return false;
        }

        /// <summary>
        /// Collects every direct child with a forbidden master type but IsMaster set into one
        /// message in str that starts with the root's serial, and returns true if at least one was
        /// found. Example: two such children at addresses 3 and 5 give one sentence listing "[3] -
        /// …" followed by ", [5] - …".
        /// </summary>
        public bool IsForbiddenRazdelMasterTyp(ref string str)
        {
            bool result = false;
            str = "";
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (MirevelDeviceModel.IsForbiddenRazdelTyp(modelChild.Typ) && modelChild.IsMaster)
                {
                    if (str == "")
                    {
                        str = "В устройстве S/N " + this.Serial.ToString() + " не могут быть мастером раздела: [" + modelChild.Addr.ToString() + "] - " + MirevelDevices.GetDesc(modelChild.Typ);
                    }
                    else
                    {
                        str += ", [" + modelChild.Addr.ToString() + "] - " + MirevelDevices.GetDesc(modelChild.Typ);
                    }
                    result = true;
                }
            }
            return result;
        }

        public bool IsForbiddenRazdelMasterTypMB(bool isSilent = false)
        {
            return false;
        }
    
        // Если что-то поменялось и какой-то блок проапгрейдился, то вернет TRUE
        public bool CheckBlocksAfterDeserialize()
        {
            // Config.Typ is synced from the model first, so the block check runs for the device
            // type stored on the model.
            this.Config.Typ = this.Typ;
            bool result = this.Config.CheckBlocksAfterDeserialize();
            DeviceBlockVersion blockVersion = this.Config.BlockVersion;
            if (blockVersion != null)
            {
                // Every block then receives the device's firmware version from BlockVersion;
                // without a version block this step is skipped.
                foreach (DeviceBlockBase configBlock in this.Config.Blocks)
                {
                    configBlock.SetVerDevice(blockVersion.Hi, blockVersion.Lo, blockVersion.Lit, blockVersion.HwRev, blockVersion.SwRev);
                }
            }
            return result;
        }

        public void CheckKeyOwnersAfterDeserialize()
        {
        }

        /// <summary>
        /// Makes sure the persisted task list holds the eight standard tasks, appending any missing
        /// ones in a fixed order, then rebuilds the ordered display list. Sibir_100 gets four
        /// entries, the Mirag_DT types eight, and every other type six. TaskIndex is set from the
        /// position in that list.
        /// </summary>
        public void CheckTasksAfterDeserialize()
        {
            if (_taskColl.Count < 1)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.FirmwareUpdate));
            }
            if (_taskColl.Count < 2)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.ClearJWork));
            }
            if (_taskColl.Count < 3)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.ClearJService));
            }
            if (_taskColl.Count < 4)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.BaseAllWrite));
            }
            if (_taskColl.Count < 5)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.BaseAllRead));
            }
            if (_taskColl.Count < 6)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.BaseVerRead));
            }
            if (_taskColl.Count < 7)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.ClearJTelem));
            }
            if (_taskColl.Count < 8)
            {
                _taskColl.Add(new MirevelDeviceTask(TaskType.ClearJCoord));
            }
            // Sets the type of each of the first eight entries to the enum value equal to its
            // position, so GetTaskByType finds the matching entry whatever type was stored;
            // entries after the eighth are left as they are.
            for (int index = 0; index < 8; index++)
            {
                _taskColl[index].TaskTyp = (TaskType)index;
            }
            int taskIndex = 0;
            // The ordered list is cleared and refilled on every call and holds the same task
            // objects as _taskColl.
            _taskCollOrdered.Clear();
            _taskCollOrdered.Add(this.GetTaskByType(TaskType.FirmwareUpdate));
            if (this.Typ != MirevelDeviceTyp.Sibir_100) // Для Сибири журналы не нужны
            {
                _taskCollOrdered.Add(this.GetTaskByType(TaskType.ClearJWork));
                _taskCollOrdered.Add(this.GetTaskByType(TaskType.ClearJService));
                if (this.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                    this.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                    this.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    _taskCollOrdered.Add(this.GetTaskByType(TaskType.ClearJTelem));
                    _taskCollOrdered.Add(this.GetTaskByType(TaskType.ClearJCoord));
                }
            }
            _taskCollOrdered.Add(this.GetTaskByType(TaskType.BaseAllWrite));
            _taskCollOrdered.Add(this.GetTaskByType(TaskType.BaseAllRead));
            _taskCollOrdered.Add(this.GetTaskByType(TaskType.BaseVerRead));

            taskIndex = 0;
            foreach (MirevelDeviceTask taskOrdered in _taskCollOrdered)               
            {
                taskOrdered.TaskIndex = taskIndex;
                taskIndex++;
            }
        }

        /// <summary>
        /// Creates Diag for this model if it is missing, then recurses into the children, which
        /// reach their own children in turn.
        /// </summary>
        public void CheckDiagAfterDeserialize()
        {
            if (_diag == null)
            {
                _diag = new MirevelDeviceDiag(this.Typ);
            }
            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                modelChild.CheckDiagAfterDeserialize();
            }
        }

        /// <summary>
        /// Returns the first task of that type in the full list, or null.
        /// </summary>
        public MirevelDeviceTask GetTaskByType(TaskType typ)
        {
            foreach (MirevelDeviceTask task in _taskColl)
            {
                if (task.TaskTyp == typ)
                {
                    return task;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the type is not shown for this device, for example ClearJTelem on a
        /// type outside the Mirag_DT group.
        /// </summary>
        public MirevelDeviceTask GetTaskOrderedByType(TaskType typ)
        {
            foreach (MirevelDeviceTask task in _taskCollOrdered)
            {
                if (task.TaskTyp == typ)
                {
                    return task;
                }
            }
            return null;
        }

        /// <summary>
        /// Marks every block of the model and of its direct children dirty after a template is
        /// loaded, so all of them count as changed.
        /// </summary>
        public void ProcessAfterDeserializeTemplate()
        {
            foreach (DeviceBlockBase configBlock in this.Config.Blocks)
            {
                configBlock.IsDirty = true;
            }

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                foreach (DeviceBlockBase configBlock in modelChild.Config.Blocks)
                {
                    configBlock.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Resets the read and write flags of every block on the model and its direct children;
        /// deeper levels are not visited.
        /// </summary>
        public void RecursiveBlockOperationClear()
        {
            foreach (DeviceBlockBase configBlock in this.Config.Blocks)
            {
                configBlock.IsRead = false;
                configBlock.IsWrite = false;
            }

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                foreach (DeviceBlockBase configBlock in modelChild.Config.Blocks)
                {
                    configBlock.IsRead = false;
                    configBlock.IsWrite = false;
                }
            }
        }

        public bool IsAllInOneLiviSensors()
        {
            return true;
        }

        public bool IsAllInOneShls()
        {
            return true;
        }

        public bool IsAllInOneKeys()
        {
            return true;
        }

        public bool IsAllInOneOuts(ref string versionLimit)
        {
            return true;
        }
    
        /// <summary>
        /// Tells whether outputs may be placed in different partitions, with versionLimit
        /// explaining a refusal. Guard-mode tactic always refuses, and two types always allow it.
        /// Four types allow it only from a minimum firmware version, and an unknown version gets a
        /// read-the-version-first message. Every other type returns false with an empty message.
        /// </summary>
        public bool IsOutputCanBeSharedBtwSkp(bool isTacticGuardMode, ref string versionLimit)
        {
            versionLimit = "";
            if (isTacticGuardMode)
            {
                versionLimit = "Внимание! Выходы управления не могут быть сконфигурированы в разных разделах (при наличии СКП) для тактики \"Режим охраны\"";
                return false;
            }
            if (this.Typ == MirevelDeviceTyp.STEMAX_ESP)
            {
                return true;
            }
            if (this.Typ == MirevelDeviceTyp.STEMAX_MX810)
            {
                // Example: a known version 1.5.9 is below 1.6.1, so the minimum-version text is
                // set, no later type check matches, and false is returned.
                if (this.Config.BlockVersion.IsVerKnown() && (!this.Config.BlockVersion.IsVerBelow(1, 6, 1)))
                    return true;
                if (this.Config.BlockVersion.IsVerKnown())
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) для прошивок не ниже STEMAX MX810 v1.6.1";
                else
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) только после чтения версии контроллера";
            }
            if (this.Typ == MirevelDeviceTyp.STEMAX_MX820)
            {
                if (this.Config.BlockVersion.IsVerKnown() && (!this.Config.BlockVersion.IsVerBelow(1, 3, 1)))
                    return true;
                if (this.Config.BlockVersion.IsVerKnown())
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) для прошивок не ниже STEMAX MX820 v1.3.1";
                else
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) только после чтения версии контроллера";
            }
            if (this.Typ == MirevelDeviceTyp.STEMAX_MX830)
            {
                if (this.Config.BlockVersion.IsVerKnown() && (!this.Config.BlockVersion.IsVerBelow(0, 0, 3)))
                    return true;
                if (this.Config.BlockVersion.IsVerKnown())
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) для прошивок не ниже STEMAX MX830 v0.0.3";
                else
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) только после чтения версии контроллера";
            }
            if (this.Typ == MirevelDeviceTyp.Mirag_M8_04)
            {
                if (this.Config.BlockVersion.IsVerKnown() && (!this.Config.BlockVersion.IsVerBelow(0, 0, 7)))
                    return true;
                if (this.Config.BlockVersion.IsVerKnown())
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) для прошивок не ниже Мираж-GSM-M8-04 v0.0.7";
                else
                    versionLimit = "Внимание! Выходы управления могут быть сконфигурированы в разных разделах (при наличии СКП) только после чтения версии контроллера";
            }
            if (this.Typ == MirevelDeviceTyp.STEMAX_MX840)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether devices attached to the model block changes to its own partition. Only
        /// Mirag_GE_X8_01, or a type with partitions visible, is considered. It is blocked when any
        /// child is something other than the four listed auxiliary types.
        /// </summary>
        public bool IsSkpProhibitsSelfRazdelChange()
        {
            if (this.Typ != MirevelDeviceTyp.Mirag_GE_X8_01 && !IsPartitionsVisible())
                return false;

            foreach (MirevelDeviceModel modelChild in this.Devices)
            {
                if (modelChild.Typ != MirevelDeviceTyp.SMKU_02_Prof &&
                    modelChild.Typ != MirevelDeviceTyp.Mirag_KD_04 &&
                    modelChild.Typ != MirevelDeviceTyp.Stemax_RZE_Livi &&
                    modelChild.Typ != MirevelDeviceTyp.Stemax_UPS122)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a sample to the hourly bucket that covers its time, creating the bucket if needed,
        /// and ignores a sample already present at the same second.
        /// </summary>
        public void RadioStatSampleInsert(RadioStatisticSample sample)
        {
            RadioStatisticHour radioStatHour = null;
            int i = 0;
            foreach (RadioStatisticHour item in this.RadioStatHourColl)
            {
                // A bucket covers the range from DtBeg inclusive to DtEnd exclusive; i ends as the
                // index of the bucket found.
                if (item.DtBeg.CompareTo(sample.Dt) <= 0 && item.DtEnd.CompareTo(sample.Dt) > 0)
                {
                    radioStatHour = item;
                    break;
                }
                i++;
            }

            if (radioStatHour == null)
            {
                radioStatHour = new RadioStatisticHour();
                // Truncates the sample time to the whole hour; for example, 14:37:12.345 gives a
                // bucket from 14:00:00.000 to 15:00:00.000.
                radioStatHour.DtBeg = sample.Dt;
                radioStatHour.DtBeg = radioStatHour.DtBeg.AddMilliseconds(-sample.Dt.Millisecond);
                radioStatHour.DtBeg = radioStatHour.DtBeg.AddSeconds(-sample.Dt.Second);
                radioStatHour.DtBeg = radioStatHour.DtBeg.AddMinutes(-sample.Dt.Minute);
                radioStatHour.DtEnd = radioStatHour.DtBeg.AddHours(1);

                // Inserts before the first bucket that starts later, keeping the list sorted, and
                // makes the new bucket the current one.
                i = 0;
                for (; i < this.RadioStatHourColl.Count; i++)
                {
                    if (this.RadioStatHourColl[i].DtBeg.CompareTo(radioStatHour.DtBeg) > 0)
                    {
                        break;
                    }
                }
                this.RadioStatHourColl.Insert(i, radioStatHour);
                this.RadioStatHourPtr = i;
            }

            // Есть возможность асинхронного запроса с разных каналов с одинаковыми данными
            bool isNew = true;
            int iChild = 0;
            // Samples match at second precision, with milliseconds ignored. iChild counts the
            // earlier samples, which is the sorted insert position as long as the list is already
            // sorted.
            foreach (RadioStatisticSample itemChild in radioStatHour.RadioStatColl)
            {
                if (itemChild.Dt.Year == sample.Dt.Year &&
                    itemChild.Dt.Month == sample.Dt.Month &&
                    itemChild.Dt.Day == sample.Dt.Day &&
                    itemChild.Dt.Hour == sample.Dt.Hour &&
                    itemChild.Dt.Minute == sample.Dt.Minute &&
                    itemChild.Dt.Second == sample.Dt.Second)
                {
                    isNew = false;
                    break;
                }
                
                if (itemChild.Dt.CompareTo(sample.Dt) < 0)
                {
                    iChild++;
                }
            }
            if (isNew)
            {
                radioStatHour.RadioStatColl.Insert(iChild, sample);
                // Only a sample added to the current bucket sets RadioStatIsChanged; a newly
                // created bucket is always current, since RadioStatHourPtr was just set to i.
                if (this.RadioStatHourPtr == i)
                {
                    this.RadioStatIsChanged = true;
                }
            }
        }

        public List<string> GetKeyFobOutControlItems()
        {
            List<String> controlItems = new List<string>();
            controlItems.Add("Нет");
            return controlItems;
        }

        /// <summary>
        /// Index 0 maps to "Нет", the only item GetKeyFobOutControlItems offers; any other index
        /// yields empty text.
        /// </summary>
        public string GetKeyFobOutControlSelected(byte outIdx)
        {
            if (outIdx == 0)
            {
                return "Нет";
            }

            return "";
        }

        public byte SetKeyFobOutControlSelected(string outStr, int shlIndex)
        {

            return 0;
        }

        /// <summary>
        /// A ROM id of 0 gives empty text. Otherwise the 64-bit id is written most significant byte
        /// first into 8 bytes and formatted by Conv.BufferToAscii with a space separator.
        /// </summary>
        public string TemperatureSensorGetStrDallas(UInt64 romId)
        {
            if (romId == 0)
                return "";

            byte[] ds18BuffBig = new byte[8];
            Mem.PutByte64(ds18BuffBig, 0, romId, Endianess.Big);
            return Conv.BufferToAscii(ds18BuffBig, " ");
        }

        /// <summary>
        /// Returns the text for server address index of base bas. Only bas 1 with index 0 or 1
        /// reads a real address, from BlockMi point 0 or 1, and consults BlockDns. Bas 2 with index
        /// 0 or 1, and bas 1 with index 2 or 3, return the text of a new IpAddr, and any other
        /// combination returns empty text.
        /// </summary>
        public string DnsGetAddress(int bas, int index)
        {
            IpAddr ipTemp = new IpAddr();
            DeviceBlockDnsBase blockDnsBase = null;
            if (index == 0)
            {
                if (bas == 1)
                {
                    if (this.Config.BlockMi == null)
                    {
                        return "";
                    }
                    ipTemp = this.Config.BlockMi.Points[0].Ip;
                    blockDnsBase = this.Config.BlockDns;
                }
                else if (bas != 2)
                {
                    return "";
                }
            }
            else if (index == 1)
            {
                if (bas == 1)
                {
                    if (this.Config.BlockMi == null)
                    {
                        return "";
                    }
                    ipTemp = this.Config.BlockMi.Points[1].Ip;
                    blockDnsBase = this.Config.BlockDns;
                }
                else if (bas != 2)
                {
                    return "";
                }
            }
            else if (index == 2)
            {
                if (bas != 1)
                {
                    return "";
                }
            }
            else if (index == 3)
            {
                if (bas != 1)
                { 
                    return "";
                }
            }
            else
            {
                return "";
            }

            if (blockDnsBase != null && blockDnsBase.IsSupportedByFirmware)
            {
                string ipAddr = ipTemp.Text;
                if (ipAddr == "255.255.255.255")
                    return blockDnsBase.Dns[index].DnsName;
                if (ipAddr == "0.0.0.0")
                    return "";
                return ipTemp.Text;
            }
            else
            {
                return ipTemp.Text;
            }
        }

        /// <summary>
        /// Stores a server address typed by the user, for the same bas and index combinations as
        /// DnsGetAddress. With DNS support, a plain dotted IPv4 address goes into the IP field and
        /// clears the DNS name. Any other text becomes the DNS name, with the IP field set to
        /// 255.255.255.255. Without DNS support the text goes into the IP field only.
        /// </summary>
        public void DnsSetAddress(int bas, int index, string value)
        {
            IpAddr ipTemp = null;
            DeviceBlockBase blockMain = null;
            DeviceBlockDnsBase blockDnsBase = null;
            if (index == 0)
            {
                if (bas == 1)
                {
                    if (this.Config.BlockMi == null)
                    {
                        return;
                    }
                    ipTemp = this.Config.BlockMi.Points[0].Ip;
                    blockMain = this.Config.BlockMi;
                    blockDnsBase = this.Config.BlockDns;
                }
                else if (bas != 2)
                {
                    return;
                }
            }
            else if (index == 1)
            {
                if (bas == 1)
                {
                    if (this.Config.BlockMi == null)
                    {
                        return;
                    }
                    ipTemp = this.Config.BlockMi.Points[1].Ip;
                    blockMain = this.Config.BlockMi;
                    blockDnsBase = this.Config.BlockDns;
                }
                else if (bas != 2)
                {
                    return;
                }
            }
            else if (index == 2)
            {
                if (bas != 1)
                {
                    return;
                }
            }
            else if (index == 3)
            {
                if (bas != 1)
                {
                    return;
                } 
            }
            else
            {
                return;
            }

            if (blockDnsBase != null && blockDnsBase.IsSupportedByFirmware)
            {
                string valueTrunk = value;
                // Names are cut to 63 characters, then lowered, with commas turned into dots and
                // localhost turned into 127.0.0.1.
                const int DnsNameMaxLen = 63;
                if (valueTrunk.Length > DnsNameMaxLen)
                {
                    valueTrunk = valueTrunk.Substring(0, DnsNameMaxLen);
                }
                valueTrunk = valueTrunk.ToLower();
                valueTrunk = valueTrunk.Replace(',', '.');
                if (valueTrunk == "localhost")
                {
                    valueTrunk = "127.0.0.1";
                }

                if (valueTrunk == "")
                {
                    valueTrunk = "0.0.0.0";
                }
                if (valueTrunk == "255.255.255.255") 
                {
                    valueTrunk = "0.0.0.0";
                }

                bool isDnsName = true;
                string[] ipParts = valueTrunk.Split('.');
                if (ipParts.Length == 4)
                {
                    int ip0 = ipParts[0].ToIntEx();
                    int ip1 = ipParts[1].ToIntEx();
                    int ip2 = ipParts[2].ToIntEx();
                    int ip3 = ipParts[3].ToIntEx();
                    string ipCheck2 = ip0.ToString() + "." + ip1.ToString() + "." + ip2.ToString() + "." + ip3.ToString();
                    if (ipCheck2 == valueTrunk)
                    {
                        isDnsName = false;
                    }
                }

                // Storing a name writes the marker into the IP field, marking BlockMi dirty if
                // that changes it, and marks the DNS block dirty only if the name changes.
                if (isDnsName)
                {
                    if (ipTemp.Text != "255.255.255.255")
                    {
                        ipTemp.Text = "255.255.255.255";
                        blockMain.IsDirty = true;
                    }
                    if (blockDnsBase.Dns[index].DnsName != valueTrunk)
                    {
                        blockDnsBase.Dns[index].DnsName = valueTrunk;
                        blockDnsBase.IsDirty = true;
                    }
                    // Дублируется для двух операторов
                    if (index == 2)
                    {
                        if (blockDnsBase.Dns[4].DnsName != valueTrunk)
                        {
                            blockDnsBase.Dns[4].DnsName = valueTrunk;
                            blockDnsBase.IsDirty = true;
                        }
                    }
                    else if (index == 3)
                    {
                        if (blockDnsBase.Dns[5].DnsName != valueTrunk)
                        {
                            blockDnsBase.Dns[5].DnsName = valueTrunk;
                            blockDnsBase.IsDirty = true;
                        }
                    }
                }
                else
                {
                    // An IP is stored directly and any leftover DNS name in the slot is cleared,
                    // so the getter no longer returns an old name.
                    if (ipTemp.Text != valueTrunk)
                    {
                        ipTemp.Text = valueTrunk;
                        blockMain.IsDirty = true;
                    }
                    if (blockDnsBase.Dns[index].DnsName != "")
                    {
                        blockDnsBase.Dns[index].DnsName = "";
                        blockDnsBase.IsDirty = true;
                    }
                    // Дублируется для двух операторов
                    if (index == 2)
                    {
                        if (blockDnsBase.Dns[4].DnsName != "")
                        {
                            blockDnsBase.Dns[4].DnsName = "";
                            blockDnsBase.IsDirty = true;
                        }
                    }
                    else if (index == 3)
                    {
                        if (blockDnsBase.Dns[5].DnsName != "")
                        {
                            blockDnsBase.Dns[5].DnsName = "";
                            blockDnsBase.IsDirty = true;
                        }
                    }
                } 
            }
            else
            {
                string valueTrunk = value;
                const int IpAddrMaxLen = 15;
                if (valueTrunk.Length > IpAddrMaxLen)
                {
                    valueTrunk = valueTrunk.Substring(0, IpAddrMaxLen);
                }

                // ipTemp and blockMain are set only for bas 1 with index 0 or 1, so every other
                // combination writes nothing here; when set, BlockMi is marked dirty even if the
                // value is unchanged.
                if (ipTemp != null)
                {
                    ipTemp.Text = valueTrunk;
                }
                if (blockMain != null)
                {
                    blockMain.IsDirty = true;
                }
            }
        }
    }
}
