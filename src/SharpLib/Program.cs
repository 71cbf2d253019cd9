using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SharpLib
{
    /// <summary>
    /// Уровень сообщения журнала трассировки
    /// </summary>
    public enum DebugLevel
    {
        Error,
        Warning,
        Notify
    }

    /// <summary>
    /// Папки диалогов открытия и сохранения, запоминаемые в настройках (индекс в ProgramConfig.FolderPaths)
    /// </summary>
    public enum FolderTypes
    {
        FolderOpenKeys,
        FolderSaveKeys,
        FolderPathDirForModule
    }

    /// <summary>
    /// Папка модуля связи сервера (индекс в ProgramConfig.FolderPaths, общий с FolderTypes)
    /// </summary>
    public enum FolderPathType
    {
        FolderPathDirForModule = FolderTypes.FolderPathDirForModule
    }

    /// <summary>
    /// Программа: папка, настройки, текущее окно, журнал трассировки, справка
    /// </summary>
    public static class Program
    {
        public const string CONFIG_FILE_NAME = "DriveConfigurator.config.xml";
        public const string LOG_FILE_NAME = "DriveConfigurator.log";
        public const string HELP_FILE_NAME = "Help.html";

        private static readonly object _traceLock = new object();
        private static string _dirName = AppDomain.CurrentDomain.BaseDirectory;
        private static ProgramConfig _config = new ProgramConfig();
        private static Window _currentWindow;
        private static ICommand _helpCommand = new HelpFileCommand();

        /// <summary>
        /// Папка программы
        /// </summary>
        public static string DirName
        {
            get { return _dirName; }
            set { _dirName = value; }
        }

        public static ProgramConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Окно-владелец для диалогов (главное окно программы)
        /// </summary>
        public static Window CurrentWindow
        {
            get { return _currentWindow; }
            set { _currentWindow = value; }
        }

        /// <summary>
        /// Команда "Справка": открывает страницу справки из папки программы
        /// </summary>
        public static ICommand HelpCommand
        {
            get { return _helpCommand; }
        }

        /// <summary>
        /// Инициализация до создания окон: загрузка настроек из папки программы
        /// </summary>
        public static void Init()
        {
            ProgramConfig config = (ProgramConfig)Xmler.LoadSerialize(ConfigFileName, typeof(ProgramConfig));
            _config = config ?? new ProgramConfig();
            _config.Normalize();
            TraceMod(DebugLevel.Notify, "App", "Старт программы");
        }

        /// <summary>
        /// Сохранение настроек в папку программы
        /// </summary>
        public static bool SaveConfig()
        {
            return Xmler.SaveSerialize(ConfigFileName, _config);
        }

        public static string ConfigFileName
        {
            get { return Path.Combine(_dirName, CONFIG_FILE_NAME); }
        }

        /// <summary>
        /// Запись строки в файл журнала трассировки в папке программы
        /// </summary>
        public static void TraceMod(DebugLevel level, string module, string text)
        {
            try
            {
                string line = Time.NowToStr(TimeStampFormat.DateTime) + " [" + level + "] " + module + ": " + text + Environment.NewLine;
                lock (_traceLock)
                {
                    File.AppendAllText(Path.Combine(_dirName, LOG_FILE_NAME), line);
                }
            }
            catch
            {
                // журнал недоступен - сообщение теряется
            }
        }

        /// <summary>
        /// Начальная папка диалога: запомненная, если она существует, иначе "Мои документы"
        /// </summary>
        public static string GetInitialFolderOrDefault(FolderTypes folder)
        {
            string path = _config.FolderPaths[(int)folder];
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                return path;
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public static string GetInitialFolderOrDefault(FolderPathType folder)
        {
            return GetInitialFolderOrDefault((FolderTypes)folder);
        }

        /// <summary>
        /// Команда справки
        /// </summary>
        private class HelpFileCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                string path = Path.Combine(_dirName, HELP_FILE_NAME);
                try
                {
                    System.Diagnostics.Process.Start(path);
                }
                catch (Exception ex)
                {
                    TraceMod(DebugLevel.Error, "App", "Ошибка открытия справки " + path + ": " + ex.Message);
                }
            }
        }
    }
}
