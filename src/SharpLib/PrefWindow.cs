/*
 * Remembers a window's left, top, width and height across runs and can apply them back to a
 * window. Every value starts as NaN, meaning "not remembered", so Load changes only what a
 * previous Save recorded. Save records values only while the window is in Normal state.
 * PrefWindowConfig adds two-way copying of the settings fields between a WindowConfig and
 * Program.Config. Its Save finishes by writing the configuration file.
 */
using System.Windows;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Запоминаемые положение и размер окна
    /// </summary>
    public class PrefWindow
    {
        /// <summary>
        /// NaN marks a value that was never saved; 0 or a negative number cannot serve, because
        /// Left and Top may legitimately be 0 or negative.
        /// </summary>
        private double _left = double.NaN;
        private double _top = double.NaN;
        private double _width = double.NaN;
        private double _height = double.NaN;

        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Применить запомненные положение и размер к окну (незапомненные остаются как в разметке)
        /// </summary>
        public void Load(Window window)
        {
            // Sizes are applied only when positive; NaN, 0 or a negative value leaves the size
            // from the markup.
            if (!double.IsNaN(_width) && _width > 0)
                window.Width = _width;
            if (!double.IsNaN(_height) && _height > 0)
                window.Height = _height;
            // Position is applied only when both coordinates are known. A half-known position
            // would put the window in an arbitrary spot.
            if (!double.IsNaN(_left) && !double.IsNaN(_top))
            {
                // Without Manual, a startup location such as CenterScreen would override the Left
                // and Top set below.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = _left;
                window.Top = _top;
            }
        }

        /// <summary>
        /// Запомнить положение и размер окна
        /// </summary>
        public void Save(Window window)
        {
            // Maximized or minimized bounds are skipped, so closing a maximized window keeps the
            // last normal-state bounds.
            if (window.WindowState != WindowState.Normal)
                return;
            _left = window.Left;
            _top = window.Top;
            // ActualWidth and ActualHeight are used because Width and Height can be NaN when the
            // window sizes to its content.
            _width = window.ActualWidth;
            _height = window.ActualHeight;
        }
    }

    /// <summary>
    /// Окно настроек: кроме положения окна, переносит значения настроек между окном и ProgramConfig
    /// </summary>
    public class PrefWindowConfig : PrefWindow
    {
        /// <summary>
        /// Save recognises these strings by exact text, so changing one changes which window values
        /// map to -1, 1 or 0.
        /// </summary>
        public const string IO_ATTEMPTS_UNLIMITED = "Не ограничено";
        public const string YES = "Да";
        public const string NO = "Нет";

        public void Load(WindowConfig window)
        {
            base.Load(window);

            ProgramConfig config = Program.Config;
            window.ConnectTypStr = config.ConnectTypStr;
            // -1 is shown as the unlimited text and any other count as its number, for example 3
            // becomes "3".
            window.DeviceIOAttempts = (config.DeviceIOAttempts == -1) ? IO_ATTEMPTS_UNLIMITED : config.DeviceIOAttempts.ToString();
            // Only 1 shows as YES. Any other value, for example 2, shows NO and is written back as
            // 0 by Save.
            window.SmartIO = (config.SmartIO == 1) ? YES : NO;
            window.Rs232Port = config.Rs232Port;
            window.Rs232BaudRate = config.Rs232BaudRate;
            window.ModemPort = config.ModemPort;
            window.ModemBaudRate = config.ModemBaudRate;
            window.ModemInitString = config.ModemInitString;
            window.TcpAddress = config.TcpAddress;
            window.TcpPort = config.TcpPort;
            window.PPPAuth = config.PPPAuth;
            window.NewsEnable = config.NewsEnable;
            window.HelpAreaDisable = config.HelpAreaDisable;
            window.WiaHost = config.WiaHost;
            window.WiaToken = config.WiaToken;
        }

        /// <summary>
        /// Значения окна в настройки и сохранение настроек в файл
        /// </summary>
        public void Save(WindowConfig window)
        {
            base.Save(window);

            ProgramConfig config = Program.Config;
            config.ConnectTypStr = window.ConnectTypStr;
            // Only the exact unlimited text maps back to -1. Any other text goes through ToIntEx.
            config.DeviceIOAttempts = (window.DeviceIOAttempts == IO_ATTEMPTS_UNLIMITED) ? -1 : window.DeviceIOAttempts.ToIntEx(10);
            config.SmartIO = (window.SmartIO == YES) ? 1 : 0;
            config.Rs232Port = window.Rs232Port;
            config.Rs232BaudRate = window.Rs232BaudRate;
            config.ModemPort = window.ModemPort;
            config.ModemBaudRate = window.ModemBaudRate;
            config.ModemInitString = window.ModemInitString;
            config.TcpAddress = window.TcpAddress;
            config.TcpPort = window.TcpPort;
            config.PPPAuth = window.PPPAuth;
            config.NewsEnable = window.NewsEnable;
            config.HelpAreaDisable = window.HelpAreaDisable;
            config.WiaHost = window.WiaHost;
            config.WiaToken = window.WiaToken;
            // Normalize runs before writing, so the saved FolderPaths has one entry per
            // FolderTypes.
            config.Normalize();

            // Writes the whole Program.Config, not only the fields copied above.
            Program.SaveConfig();
        }
    }
}
