using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using SharpLib;

namespace DriveConfigurator
{
    /// <summary>
    /// Главное окно: главное меню и рабочая область
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Program.CurrentWindow = this;

            PART_mainMenu.Init(new MainMenuHandler(OnMainMenu));
        }

        /// <summary>
        /// Операции главного меню
        /// </summary>
        private void OnMainMenu(MainMenuOperation operation)
        {
            switch (operation)
            {
                case MainMenuOperation.Config:
                    ShowConfig();
                    break;
                case MainMenuOperation.About:
                    ShowAbout();
                    break;
                case MainMenuOperation.Exit:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Окно настроек; настройки сохраняет само окно при закрытии
        /// </summary>
        private void ShowConfig()
        {
            WindowConfig window = new WindowConfig();
            window.ShowDialog();
        }

        private void ShowAbout()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            WindowMessageBox.ShowInformation("Конфигуратор панелей охраны и телеметрии\nВерсия " + version);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Program.SaveConfig();
        }
    }
}
