/*
 * Runs the dialog that sets the log level of each device block, with named profiles kept as XML
 * files in a log folder under the program directory. The constructor rebuilds the two fixed
 * profiles and loads the other saved ones. It then picks or creates the profile matching the
 * device's current settings and builds one row view model per block the device type supports. On
 * load, and after adding or deleting a profile, OnServiceLogListChanged refills the profile combo
 * box and UpdateUIState rebinds every row to the current profile. Switching profiles or pressing
 * OK saves the current profile, and the caller reads the result through BlockLog.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace SharpLib
{
    public partial class WindowServiceLogs : Window
    {
        /// <summary>
        /// Folder name under the program directory. Every profile is stored there as one file named
        /// after its ConfigName.
        /// </summary>
        private const string XML_DIR_NAME = "log";

        private MirevelDeviceModel _model;
        private ObservableCollection<DeviceBlockLog> _blockLogColl;         // Коллекция конфигураций лога.
        private ObservableCollection<ServiceLogsViewModel> _logsViewModelColl;
        private DeviceBlockLog _blockLog;                                   // Текущие настройки блоков лога.
        /// <summary>
        /// Profile the dialog ends on. Once OK closes the window, the caller reads it here, and it
        /// has already been saved.
        /// </summary>
        public DeviceBlockLog BlockLog { get { return _blockLog; } }
        /// <summary>
        /// Cleared while UpdateUIState rebinds the rows, so selection changes raised by that
        /// rebinding don't recount log activity. Only choices made after the rebinding do.
        /// </summary>
        private bool _comboBoxInListChangedByHuman;

        public WindowServiceLogs(MirevelDeviceModel model)
        {
            _comboBoxInListChangedByHuman = false;

            //-----------------------------------------------------------
            // Параметры окна.
            _model = model;
            _blockLog = null;
            InitializeComponent();
            // The window is owned by the program's current window, so it stays in front of that
            // window, and it is kept off the taskbar.
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            //-----------------------------------------------------------
            // Загрузка конфигураций лога.
            _blockLogColl = new ObservableCollection<DeviceBlockLog>();

            // Создаём обязательные конфигурации.
            LoadConfigCreateIfNotExist("Выкл.");
            // LoadConfigCreateIfNotExist never reads files for these two names, so both fixed
            // profiles are rebuilt from factory defaults on every open and saved over their files.
            // Levels saved to them earlier don't carry over.
            LoadConfigCreateIfNotExist("Вкл.");

            // Прочие конфигурации лога.
            string dirName = GetServiceLogFileDir();
            if (Directory.Exists(dirName))
            {
                // Files that fail to deserialize are skipped, and files claiming a fixed profile
                // name are ignored so the freshly built fixed profiles stay the only ones with
                // those names. The unnamed profile of an earlier device is ignored too: it is made
                // anew below from this device's levels.
                foreach (string fileName in Directory.GetFiles(dirName, "*.xml"))
                {
                    DeviceBlockLog config = (DeviceBlockLog)Xmler.LoadSerialize(fileName, typeof(DeviceBlockLog));
                    if (config == null) continue;
                    if (config.ConfigName == "Выкл." || config.ConfigName == "Вкл." || config.ConfigName == "Без имени") continue;
                    _blockLogColl.Add(config);
                }
            }

            // Определяем, есть ли в коллекции текущая конфигурация.
            foreach (DeviceBlockLog config in _blockLogColl)
            {
                // A profile counts as current when IsSame says it matches the device's live
                // settings. The loop doesn't break, so if several match, the last one wins;
                // CopyConfig then loads the live settings into it.
                if (_model.Config.BlockLog.IsSame(config))
                {
                    _blockLog = config;
                    _blockLog.CopyConfig(_model.Config.BlockLog);
                }
            }

            // Если в коллекции нет текущей конфигурации, создаём её.
            if (_blockLog == null)
            {
                // No profile matched, so the live settings become a "Без имени" profile that is
                // added and saved at once. Either way, the constructor ends with _blockLog set.
                _blockLog = new DeviceBlockLog();
                _blockLog.CopyConfig(_model.Config.BlockLog);
                _blockLog.ConfigName = "Без имени";
                // Добавляем созданную начальную конфигурацию в коллекцию.
                _blockLogColl.Add(_blockLog);
                LogConfigSave(_blockLog);
            }

            //-----------------------------------------------------------
            // Модели отображения записей лога устройства.
            _logsViewModelColl = new ObservableCollection<ServiceLogsViewModel>();

            // Добавляем модули в порядке, соответствующем прошивке.
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Config));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Netman));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Sti));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Kernel));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Rcd));
            // Every block guarded by this test is skipped for the three Mirag_DT types, and all
            // other types get it. A row finds its level slot from its block value, not its
            // position, so dropping rows doesn't shift the others.
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Dvn));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Rs485));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ManModem));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ManEth));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ManTelecom));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Boot));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ManRadio));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Telemetry));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ManSerial));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ManModem_2));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.SoftWdt));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Stats));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Shutdown));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Antenna));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Test));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Test2));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Record));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Record2));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Service));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Level));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Balance));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Reg));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ReadSms));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Incoming));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Sim2));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Planning));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.SyncSms));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Gprs));
            // Exactly one pair is added: Gps and ModemPower for the three Mirag_DT types, and
            // Transit and Private for every other type.
            if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 || _model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
            {
                _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Gps));
                _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ModemPower));
            }
            else
            {
                _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Transit));
                _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Private));
            }
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ModemSleep));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.SmsCommand));

            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChMi));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChData));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChSms));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChVoice));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChEth));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChUsb));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChTelecom));
            // ChBluetooth is added only for Mirag_DT_02 and Mirag_DT_03, not for Mirag_DT_01.
            if (_model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ChBluetooth));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Sock));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Modem));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ProtoMsrv));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Telecom));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ProtoFB));        // Протокол Форт-Телеком
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ProtoCid));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ProtoSia));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Dallas));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ExKd));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Menu));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ExDs18));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ProtoAloton));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Eth));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Serial));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.SerialSpi));
            _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Navigate));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.Radio));
            // ProtEgts is the inverse case: only the three Mirag_DT types get this row.
            if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 || _model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.ProtEgts));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvRs485));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvAstra));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvStrelec));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvTransit));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvRadio));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvPstn));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DrvBolid));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DRV_ASTRAM));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.PROTO_DNS));
            if (_model.Typ != MirevelDeviceTyp.Mirag_DT_01 && _model.Typ != MirevelDeviceTyp.Mirag_DT_02 && _model.Typ != MirevelDeviceTyp.Mirag_DT_03) _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.CMD));
            // DRV_LEO and DRV_RUBEZH are chosen by explicit type lists instead. STEMAX_TX440
            // appears in both lists, so it gets both rows.
            if (
                _model.Typ == MirevelDeviceTyp.STEMAX_MX810
                || _model.Typ == MirevelDeviceTyp.STEMAX_ESP
                || _model.Typ == MirevelDeviceTyp.STEMAX_MX820
                || _model.Typ == MirevelDeviceTyp.STEMAX_MX830
                || _model.Typ == MirevelDeviceTyp.STEMAX_MX840
                || _model.Typ == MirevelDeviceTyp.STEMAX_TX440
                )
            {
                _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DRV_LEO));
            }
            if (
                _model.Typ == MirevelDeviceTyp.Mirag_T4_04
                || _model.Typ == MirevelDeviceTyp.Mirag_GE_iX_01
                || _model.Typ == MirevelDeviceTyp.STEMAX_TX440
                )
            {
                _logsViewModelColl.Add(new ServiceLogsViewModel(MirevelBlock.DRV_RUBEZH));
            }
        }

        //#############################################################################
        #region Внутренние методы

        private string GetServiceLogFileDir() { return Program.DirName + @"\" + XML_DIR_NAME; }
        /// <summary>
        /// The profile name is used as the file name as it stands, so "Вкл." is stored as Вкл..xml.
        /// This is why the plus handler refuses names containing invalid file-name characters.
        /// </summary>
        private string GetServiceLogFileName(string configName) { return GetServiceLogFileDir() + @"\" + configName + @".xml"; }

        // Сохраняем конфигурацию лога в файл.
        private void LogConfigSave(DeviceBlockLog blockLog)
        {
            // Создание каталога.
            string dirPath = GetServiceLogFileDir();
            // The folder is created on first save, and Xmler.SaveSerialize then writes the profile
            // under its current ConfigName.
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // Сериализация конфигурации и сохранение в файл.
            Xmler.SaveSerialize(GetServiceLogFileName(blockLog.ConfigName), blockLog);
        }

        // Удаляем конфигурацию лога.
        private void LogConfigDelete(DeviceBlockLog blockLog)
        {
            // Удаляем из коллекции загруженных конфигураций.
            _blockLogColl.Remove(blockLog);
            // Удаляем конфигурацию.
            Files.DeleteFile(GetServiceLogFileName(blockLog.ConfigName));
        }

        // Если конфигурация с заданным именем отсутствует, создаём её.
        private void LoadConfigCreateIfNotExist(string configName)
        {
            DeviceBlockLog config = null;
            string dirName = GetServiceLogFileDir();

            if (Directory.Exists(dirName))
            {
                // Only non-fixed names are looked up on disk, and the first file whose ConfigName
                // matches is added as loaded, without saving it again. The two fixed names, and
                // any name not found on disk, fall through to a freshly built profile.
                if (configName != "Вкл." && configName != "Выкл.")
                {
                    foreach (string fileName in Directory.GetFiles(dirName, "*.xml"))
                    {
                        config = (DeviceBlockLog)Xmler.LoadSerialize(fileName, typeof(DeviceBlockLog));
                        if (config != null)
                        {
                            if (config.ConfigName == configName)
                            {
                                _blockLogColl.Add(config);
                                return;
                            }
                        }
                    }
                }
            }
            // A new profile starts from the factory levels for this device type. It is saved at
            // once, so its file exists even if the dialog is cancelled.
            config = new DeviceBlockLog();
            config.SetTypDevice(_model.Typ);
            config.Factory();
            config.ConfigName = configName;

            // Предустановленные уровни для некоторых конфигураций
            if (config.ConfigName == "Выкл.")
            {
                // "Выкл." sets IsLogEnableOnDevice to false and "Вкл." sets it to true. Any other
                // new profile keeps whatever Factory set.
                config.IsLogEnableOnDevice = false;
            }
            else if (config.ConfigName == "Вкл.")
            {
                config.IsLogEnableOnDevice = true;
            }
            config.LogDaysRecalculate();     // Расчет активности.

            _blockLogColl.Add(config);
            LogConfigSave(config);
        }

        #endregion
        //#############################################################################
        #region Обработчики событий окна

        // Окно загружено, загружаем список настроек.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the profile combo box and binds the rows for the first time. Until this runs,
            // no row has a profile attached.
            OnServiceLogListChanged();
        }

        // Кнопка ОК.
        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // The current profile is saved before DialogResult is set. Setting it closes the
            // dialog and makes ShowDialog return true.
            LogConfigSave(_blockLog);
            DialogResult = true;
        }

        // Изменилась конфигурация в списке.
        private void PART_comboBoxLogConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The switch happens only when the new selection differs from the box's Text and that
            // Text is not empty. Otherwise _blockLog is left as it is.
            string text = (sender as ComboBox).Text;
            string selectedItem = "";
            if ((sender as ComboBox).SelectedItem != null)
            {
                selectedItem = (sender as ComboBox).SelectedItem.ToString();
                if (selectedItem != text && text != "")
                {
                    // Ищем в коллекции объект, соответствующий выбранному в списке имени.
                    foreach (DeviceBlockLog config in _blockLogColl)
                    {
                        if (selectedItem == config.ConfigName)
                        {
                            // The outgoing profile is saved before switching, so level edits made
                            // in the rows are kept when another profile is picked.
                            LogConfigSave(_blockLog);

                            _blockLog = config;
                            UpdateUIState();
                            return;
                        }
                    }
                }
            }
        }

        // Изменился список настроек.
        private void OnServiceLogListChanged()
        {
            // Очищаем список настроек.
            PART_comboBoxLogConfig.Items.Clear();

            // Загружаем имена сохранённых настроек в лист.
            bool existItem = false;
            // Names appear in collection order: the two fixed profiles first, then profiles loaded
            // from files, then "Без имени" if it was created, then profiles added during this
            // session.
            foreach (DeviceBlockLog config in _blockLogColl)
            {
                PART_comboBoxLogConfig.Items.Add(config.ConfigName);
                // _blockLog must be non-null here. The constructor and the add and delete handlers
                // always leave it set.
                if (config.ConfigName == _blockLog.ConfigName)
                {
                    existItem = true;
                }
            }

            // Определяем загрузку первой настройки в список.
            if (!existItem && _blockLogColl.Count > 0)
            {
                // If the current profile's name isn't in the list, the first entry, which is a
                // fixed profile, becomes current.
                _blockLog = _blockLogColl[0];
            }

            // Выбираем загружаемую настройку в выпадающем списке.
            PART_comboBoxLogConfig.SelectedItem = _blockLog.ConfigName;

            // Обновляем отображение блоков лога.
            UpdateUIState();
        }

        #endregion
        //#############################################################################
        #region Обновляем переключатели списков блоков в соответствии с обязательными настройками

        private void UpdateUIState()
        {
            _comboBoxInListChangedByHuman = false;

            bool comboEnabled = false;
            // Fixed profiles keep the minus button and every row's level combo disabled, so they
            // can't be deleted or edited here. Any other profile enables both.
            if (_blockLog.ConfigName == "Выкл.")
            {
                PART_buttonMinus.IsEnabled = false;
            }
            else if (_blockLog.ConfigName == "Вкл.")
            {
                PART_buttonMinus.IsEnabled = false;
            }
            else
            {
                PART_buttonMinus.IsEnabled = true;
                comboEnabled = true;
            }

            // Костыль
            PART_listViewLogBlocks.DataContext = null;
            // Every row is pointed at the same profile object, so a level chosen in any row writes
            // straight into _blockLog.
            foreach (ServiceLogsViewModel viewModel in _logsViewModelColl)
            {
                viewModel.ApplyViewModel(_blockLog, comboEnabled);
            }
            PART_listViewLogBlocks.DataContext = _logsViewModelColl;

            // Выводим значение Активность лога  
            PART_textBoxLogActivity.Text = _blockLog.CountLogRes == 0xFFFF ? "" : _blockLog.CountLogRes.ToString();

            // Set only after rebinding finishes, so from here on a level picked in a row recounts
            // activity.
            _comboBoxInListChangedByHuman = true;
        }

        // Плюс - добавляем новую конфигурацию лога
        private void PART_buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            WindowPromt pr = new WindowPromt("Введите имя конфигурации", false, false);
            pr.Text = "";
            if (pr.ShowDialog() == true)
            {
                // Invalid file-name characters at the ends are trimmed; a name with such characters
                // inside is refused.
                string name = pr.Text.Trim(Path.GetInvalidFileNameChars());
                // Only invalid file-name characters are trimmed from the ends, not spaces. For
                // example, "log|" becomes "log", while "lo|g" is refused, because the name becomes
                // the file name.
                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    WindowMessageBox.ShowError("Имя содержит недопустимые символы, добавление отменено");
                    return;
                }
                // Проверяем длину имени.
                if (name.Length == 0)
                {
                    WindowMessageBox.ShowError("Имя не назначено, добавление отменено");
                    return;
                }
                // Truncation happens before the duplicate check. A longer name whose first 150
                // characters match an existing profile is therefore refused.
                if (name.Length > 150)
                {
                    WindowMessageBox.ShowWarning("Длина имени превышает пороговое значение, укорочено до 150 символов");
                    name = name.Substring(0, 150);
                }

                // Проверяем существующие конфигурации на совпадение имени.
                foreach (DeviceBlockLog config in _blockLogColl)
                {
                    // Names are compared exactly. The fixed profiles are always in the collection,
                    // so their names can't be taken by a new profile.
                    if (config.ConfigName == name)
                    {
                        WindowMessageBox.ShowError("Конфигурация с указанным именем уже существует, сохранение отменено");
                        return;
                    }
                }

                // Копируем текущую конфигурацию.
                DeviceBlockLog newConfig = new DeviceBlockLog();
                // The copy starts from the current profile's levels, not from the device, and
                // recalculates its own activity count.
                newConfig.CopyConfig(_blockLog);
                newConfig.ConfigName = name;        // Имя.
                newConfig.LogDaysRecalculate();     // Расчет активности.

                // Запоминаем текущую конфигурацию.
                DeviceBlockLog oldBlockLog = _blockLog;

                // Заменяем текущую конфигурацию.
                _blockLog = newConfig;
                // Добавляем её в коллекцию конфигураций.
                _blockLogColl.Add(_blockLog);
                // Сохраняем конфигурацию в файл.
                LogConfigSave(_blockLog);

                // Если текущая конфигурация была без имени, удаляем её.
                if (oldBlockLog.ConfigName == "Без имени")
                {
                    // Once a named copy exists, the "Без имени" profile is removed from the list
                    // and its file is deleted.
                    LogConfigDelete(oldBlockLog);
                }

                // Refilling the list selects the new profile, because it is now current and its
                // name is in the collection.
                OnServiceLogListChanged();
            }
        }

        // Минус - удаляем конфигурацию лога
        private void PART_buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            // Only non-fixed profiles reach this point, because UpdateUIState disables this button
            // for the two fixed ones. Those two always remain, so a first entry exists after the
            // deletion.
            if (WindowMessageBox.ShowQuestion("Удалить конфигурацию '" + _blockLog.ConfigName + "'?") == MessageBoxResult.Yes)
            {
                LogConfigDelete(_blockLog);
                // В выпадающий список выбора конфигурации загружаем имена.
                if (_blockLogColl.Count > 0)
                {
                    _blockLog = _blockLogColl[0];
                }
                OnServiceLogListChanged();
            }
        }

        // Выбор комбо бокса в листвью.
        private void ListComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while UpdateUIState rebinds. Otherwise activity is recounted from the
            // current profile's levels and shown, and a count of 0xFFFF leaves the box empty.
            if (_comboBoxInListChangedByHuman)
            {
                _blockLog.LogDaysRecalculate();
                // Выводим значение Активность лога  
                PART_textBoxLogActivity.Text = _blockLog.CountLogRes == 0xFFFF ? "" : _blockLog.CountLogRes.ToString();
            }
        }

        #endregion
    }
}
