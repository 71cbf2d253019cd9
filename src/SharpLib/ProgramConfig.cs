/*
 * Holds all program settings as public read/write properties over private fields, read from and
 * written to an XML file by Program.Init and Program.SaveConfig. The field initializers are the
 * defaults: a new instance has them, and so does a configuration that failed to load.
 * PrefWindowConfig copies the connection and display fields to and from the settings window. The
 * nested PrefWindow objects keep geometry for individual windows. Normalize must run after loading
 * or before saving so that FolderPaths can be indexed by every FolderTypes value.
 */
using System;
using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Настройки программы; хранятся в XML-файле в папке программы (Program.Init, Program.SaveConfig)
    /// </summary>
    public class ProgramConfig
    {
        /// <summary>
        /// The connection type is stored as its display text rather than as the enum value. The
        /// default is the text of DeviceConnectTyp.Usb.
        /// </summary>
        private string _connectTypStr = DeviceConnectTyp.Usb.ToText();
        /// <summary>
        /// The default is 3 attempts. -1 means unlimited, and the settings window shows it as text.
        /// </summary>
        private int _deviceIOAttempts = 3;
        /// <summary>
        /// 1 enables the option. PrefWindowConfig turns any other value into 0 on the next save.
        /// </summary>
        private int _smartIO = 1;
        private string _rs232Port = "COM1";
        private string _rs232BaudRate = "115200";
        private string _modemPort = "COM1";
        private string _modemBaudRate = "9600";
        private string _modemInitString = "";
        private string _tcpAddress = "";
        private string _tcpPort = "";
        private byte _pppAuth = 0;
        /// <summary>
        /// These yes/no settings are stored as display text. NewsEnable and HelpAreaDisable are
        /// copied to and from the window unchanged.
        /// </summary>
        private string _newsEnable = "Да";
        private string _newsUrl = "http://news.example/updates/";
        private UsbAuthType _usbAuthType = UsbAuthType.EncryptedThenUnencrypted;
        /// <summary>
        /// Starts as an empty array rather than null, so a fresh configuration can be enumerated
        /// without checks.
        /// </summary>
        private string[] _usbExtraPorts = new string[0];
        private string _helpAreaDisable = "Нет";
        private string _wiaHost = "";
        private string _wiaToken = "";
        /// <summary>
        /// Sized to the number of FolderTypes members, so it has three entries, all null.
        /// Program.GetInitialFolderOrDefault indexes it by (int)FolderTypes. FolderPathType shares
        /// index 2.
        /// </summary>
        private string[] _folderPaths = new string[Enum.GetValues(typeof(FolderTypes)).Length];
        private string _sbinPath = "";
        private string _addPartTemplateName = "";
        private bool _addPartTemplateIsApply = false;
        private bool _isWriteReadBaseExpanded = false;
        private List<PcnConnect> _pcnConnects = new List<PcnConnect>();
        /// <summary>
        /// An index into PcnConnects that starts at 0 even while the list is empty; it is not
        /// checked against the list here.
        /// </summary>
        private int _pcnConnectSel = 0;
        /// <summary>
        /// Only the settings window uses PrefWindowConfig, which also moves settings fields. The
        /// other windows keep geometry alone in plain PrefWindow objects.
        /// </summary>
        private PrefWindowConfig _prefConfig = new PrefWindowConfig();
        private PrefWindow _prefWriteReadBase = new PrefWindow();
        private PrefWindow _prefProviders = new PrefWindow();
        private PrefWindow _prefNews = new PrefWindow();

        /// <summary>
        /// Тип канала подключения (текст DeviceConnectTyp)
        /// </summary>
        public string ConnectTypStr
        {
            get { return _connectTypStr; }
            set { _connectTypStr = value; }
        }

        /// <summary>
        /// Попыток обмена с устройством, -1 - не ограничено
        /// </summary>
        public int DeviceIOAttempts
        {
            get { return _deviceIOAttempts; }
            set { _deviceIOAttempts = value; }
        }

        /// <summary>
        /// 1 - записывать только измененные блоки конфигурации
        /// </summary>
        public int SmartIO
        {
            get { return _smartIO; }
            set { _smartIO = value; }
        }

        public string Rs232Port
        {
            get { return _rs232Port; }
            set { _rs232Port = value; }
        }

        public string Rs232BaudRate
        {
            get { return _rs232BaudRate; }
            set { _rs232BaudRate = value; }
        }

        public string ModemPort
        {
            get { return _modemPort; }
            set { _modemPort = value; }
        }

        public string ModemBaudRate
        {
            get { return _modemBaudRate; }
            set { _modemBaudRate = value; }
        }

        public string ModemInitString
        {
            get { return _modemInitString; }
            set { _modemInitString = value; }
        }

        public string TcpAddress
        {
            get { return _tcpAddress; }
            set { _tcpAddress = value; }
        }

        public string TcpPort
        {
            get { return _tcpPort; }
            set { _tcpPort = value; }
        }

        public byte PPPAuth
        {
            get { return _pppAuth; }
            set { _pppAuth = value; }
        }

        public string NewsEnable
        {
            get { return _newsEnable; }
            set { _newsEnable = value; }
        }

        /// <summary>
        /// Страница обновлений, из которой окно новостей берет новости устройств
        /// </summary>
        public string NewsUrl
        {
            get { return _newsUrl; }
            set { _newsUrl = value; }
        }

        /// <summary>
        /// Вход в устройства, найденные на USB (MirevelDeviceManagerUsb)
        /// </summary>
        public UsbAuthType UsbAuthType
        {
            get { return _usbAuthType; }
            set { _usbAuthType = value; }
        }

        /// <summary>
        /// Порты, которых нет в списке портов системы, опрашиваемые при поиске устройств на USB:
        /// путь к устройству опрашивается, пока он существует, имя порта (COM5) - всегда
        /// </summary>
        public string[] UsbExtraPorts
        {
            get { return _usbExtraPorts; }
            set { _usbExtraPorts = value; }
        }

        public string HelpAreaDisable
        {
            get { return _helpAreaDisable; }
            set { _helpAreaDisable = value; }
        }

        public string WiaHost
        {
            get { return _wiaHost; }
            set { _wiaHost = value; }
        }

        public string WiaToken
        {
            get { return _wiaToken; }
            set { _wiaToken = value; }
        }

        /// <summary>
        /// Запомненные папки диалогов, индекс - FolderTypes
        /// </summary>
        public string[] FolderPaths
        {
            get { return _folderPaths; }
            // The setter accepts an array of any length, for example a shorter one read from an
            // older file. Normalize pads it afterwards.
            set { _folderPaths = value; }
        }

        public string SbinPath
        {
            get { return _sbinPath; }
            set { _sbinPath = value; }
        }

        public string AddPartTemplateName
        {
            get { return _addPartTemplateName; }
            set { _addPartTemplateName = value; }
        }

        public bool AddPartTemplateIsApply
        {
            get { return _addPartTemplateIsApply; }
            set { _addPartTemplateIsApply = value; }
        }

        public bool IsWriteReadBaseExpanded
        {
            get { return _isWriteReadBaseExpanded; }
            set { _isWriteReadBaseExpanded = value; }
        }

        /// <summary>
        /// Сохраненные соединения с сервером (окно подключения к серверу) и выбранное из них
        /// </summary>
        public List<PcnConnect> PcnConnects
        {
            get { return _pcnConnects; }
            set { _pcnConnects = value; }
        }

        public int PcnConnectSel
        {
            get { return _pcnConnectSel; }
            set { _pcnConnectSel = value; }
        }

        public PrefWindowConfig PrefConfig
        {
            get { return _prefConfig; }
            set { _prefConfig = value; }
        }

        public PrefWindow PrefWriteReadBase
        {
            get { return _prefWriteReadBase; }
            set { _prefWriteReadBase = value; }
        }

        public PrefWindow PrefProviders
        {
            get { return _prefProviders; }
            set { _prefProviders = value; }
        }

        public PrefWindow PrefNews
        {
            get { return _prefNews; }
            set { _prefNews = value; }
        }

        /// <summary>
        /// Дополнить загруженные настройки: по одной папке на каждый FolderTypes
        /// </summary>
        public void Normalize()
        {
            // With the three FolderTypes members, count is 3.
            int count = Enum.GetValues(typeof(FolderTypes)).Length;
            // A null or short array is replaced. An array with exactly count entries or more is
            // left unchanged, so extra entries are kept.
            if (_folderPaths == null || _folderPaths.Length < count)
            {
                // Example: a loaded array of 2 paths becomes 3 entries. Indices 0 and 1 are copied
                // and index 2 stays null, so GetInitialFolderOrDefault falls back to My Documents
                // for it.
                string[] paths = new string[count];
                if (_folderPaths != null)
                    Array.Copy(_folderPaths, paths, _folderPaths.Length);
                _folderPaths = paths;
            }
        }
    }
}
