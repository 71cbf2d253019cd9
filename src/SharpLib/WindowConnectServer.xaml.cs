/*
 * Lets the user pick or edit one of several saved server connections and enter its password.
 * Entries come in through the public PcnConnectColl and PcnConnectSel. The dialog shows the
 * selected entry's address, port, user and DLL path in the edit fields, and writes edits back into
 * that entry before switching or accepting. On OK the field values are also copied into the Addr,
 * Port, User, Pass and DllPath properties, with the password kept only there and never stored in a
 * PcnConnect entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

// ReSharper disable once CheckNamespace
namespace SharpLib
{
    public partial class WindowConnectServer
    {
        public ObservableCollection<PcnConnect> PcnConnectColl { get; set; } // Коллекция сохраненных конфигураций
        /// <summary>
        /// Index into PcnConnectColl of the entry shown in the fields. Every handler reads the
        /// collection at this index, so it must point at an existing entry.
        /// </summary>
        public int PcnConnectSel { get; set; }              // Номер выбранного соединения
        public string Addr { get; set; }                    // Ip адрес TCP хоста
        public string Port { get; set; }                    // Порт TCP хоста (только цифры)
        public string User { get; set; }                    // Имя пользователя
        public string Pass { get; set; }                    // Пароль
        public string DllPath { get; set; }                 // Путь к библиотеке связи

        // ========================================================================================================================================

        // Конструктор

        public WindowConnectServer()
        {
            PcnConnectColl = new ObservableCollection<PcnConnect>();
            PcnConnectSel = 0;
            Addr = "";
            Port = "";
            User = "";
            Pass = "";
            DllPath = "";

            InitializeComponent();

            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

          Title = "Соединение с сервером";
        }

        // Обработчики событий ===============================================

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Загрузка
            
            if (PcnConnectColl.Count == 0)
            {
                // Guarantees at least one entry so that indexing by PcnConnectSel works; the
                // placeholder gets empty fields and becomes the selection.
                PcnConnectColl.Add(new PcnConnect());
                PcnConnectColl[0].Name = "Новое соединение <без имени>";
                PcnConnectColl[0].Addr = "";
                PcnConnectColl[0].User = "";
                PcnConnectColl[0].Port = "";
                PcnConnectSel = 0;
            }

            // The list comes first, then the fields: the combo box must hold the names before its
            // SelectedIndex is set, and the fields are then filled from the same entry.
            OnConnectListChanged();

            OnConnectSelChanged();

            // With no address yet, focus goes to the address box; otherwise the entry is already
            // filled in and only the password is left to type.
            if (PART_textEditAddr.Text == "")
                PART_textEditAddr.PART_textBox.Focus();
            else
                PART_textEditPass.PART_password.Focus();

            // Скрыть неиспользуемые опции

            PART_labelDll.Visibility = Visibility.Collapsed;
            // The DLL path row is hidden, but its text is still copied to DllPath on OK and into
            // the selected entry.
            PART_stackDllPath.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Copies the fields out, saves them into the selected entry, then closes the dialog as
        /// accepted.
        /// </summary>
        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Окей
            
            Addr = PART_textEditAddr.Text;
            Port = PART_textEditPort.Text;
            User = PART_textEditUser.Text;
            Pass = PART_textEditPass.PasswordText;
            DllPath = PART_textEditDllPath.Text;

            OnSaveCurrentValues();

            DialogResult = true;
        }

        /// <summary>
        /// WPF updates Text after SelectionChanged, so Text holds the old name and SelectedItem
        /// holds the new one. The entry is found by name, which works because the add button
        /// refuses duplicate names. The old entry is saved before the index moves.
        /// </summary>
        private void PART_comboBoxConnect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Выбор другого соединения
            
            string text1 = (sender as ComboBox).Text;
            string text2 = "";

            // ReSharper disable once RedundantCheckBeforeAssignment
            if ((sender as ComboBox).SelectedItem != null)
            {
                text2 = (sender as ComboBox).SelectedItem.ToString();

                if ((text2 != text1) && (text1 != ""))
                {
                    int index = 0;

                    foreach (PcnConnect item in PcnConnectColl)
                    {
                        if (text2 == item.Name)
                        {
                            OnSaveCurrentValues();

                            PcnConnectSel = index;

                            OnConnectSelChanged();

                            return;
                        }

                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the fields from the selected entry without touching the password box. The minus
        /// button is disabled at index 0, so the minus handler never runs on the first entry and
        /// the index after a removal stays at zero or above.
        /// </summary>
        private void OnConnectSelChanged()
        {
            // Смена текущего соединения
            
            PART_textEditAddr.Text = PcnConnectColl[PcnConnectSel].Addr;
            PART_textEditPort.Text = PcnConnectColl[PcnConnectSel].Port;
            PART_textEditUser.Text = PcnConnectColl[PcnConnectSel].User;
            PART_textEditDllPath.Text = PcnConnectColl[PcnConnectSel].DllPath;
            SetDllPathTooltip(PcnConnectColl[PcnConnectSel].DllPath);

            // Включение кнопки "-"
            
            PART_buttonMinus.IsEnabled = (PcnConnectSel != 0) ? true : false;
        }

        /// <summary>
        /// Rebuilds the names from the collection and reselects PcnConnectSel, so it must follow
        /// every add or remove.
        /// </summary>
        private void OnConnectListChanged()
        {
            // Обновление списка соединений
            
            PART_comboBoxConnect.Items.Clear();

            foreach (PcnConnect item in PcnConnectColl)
            {
                PART_comboBoxConnect.Items.Add(item.Name);
            }

            PART_comboBoxConnect.SelectedIndex = PcnConnectSel;
        }

        /// <summary>
        /// Writes the address, port, user and DLL path into the selected entry; the name and
        /// password are left alone.
        /// </summary>
        private void OnSaveCurrentValues()
        {
            // Сохранить значения в текущем соединении

            PcnConnectColl[PcnConnectSel].Addr = PART_textEditAddr.Text;
            PcnConnectColl[PcnConnectSel].Port = PART_textEditPort.Text;
            PcnConnectColl[PcnConnectSel].User = PART_textEditUser.Text;
            PcnConnectColl[PcnConnectSel].DllPath = PART_textEditDllPath.Text;
        }

        /// <summary>
        /// The name is rejected when empty, cut to 150 characters when longer, and rejected when it
        /// matches an existing name after cutting. The new entry becomes the selection and takes
        /// the values now in the fields, then the list and fields are refreshed.
        /// </summary>
        private void PART_buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            // Добавление соединения

            var window = new WindowPromt("Введите имя соединения", false, false) { Text = "" };
            var result = window.ShowDialog();
            if (result == true)
            {
                string nameNew = window.Text;

                if (nameNew.Length == 0)
                {
                    WindowMessageBox.ShowError("Имя не назначено, добавление отменено");
                    return;
                }

                if (nameNew.Length > 150)
                {
                    WindowMessageBox.ShowWarning("Длина имени превышает пороговое значение, укорочено до 150 символов");
                    nameNew = nameNew.Substring(0, 150);
                }

                foreach (PcnConnect item in PcnConnectColl)
                {
                    if (item.Name == nameNew)
                    {
                        WindowMessageBox.ShowError("Соединение с указанным именем уже существует, добавление отменено");
                        return;
                    }
                }

                 PcnConnectColl.Add(new PcnConnect());
                 PcnConnectSel = PcnConnectColl.Count - 1;
                 PcnConnectColl[PcnConnectSel].Name = nameNew;
                 OnSaveCurrentValues();
                 OnConnectListChanged();
                 OnConnectSelChanged();
            }

        }

        /// <summary>
        /// After removal the selection moves to the previous entry: with three entries and index 2
        /// selected, index 1 is shown next.
        /// </summary>
        private void PART_buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            // Удаление соединения

            if (WindowMessageBox.ShowQuestion("Удалить соединение '" + PcnConnectColl[PcnConnectSel].Name + "'?") == MessageBoxResult.Yes)
            {
                PcnConnectColl.Remove(PcnConnectColl[PcnConnectSel]);
                PcnConnectSel--;
                OnConnectListChanged();
                OnConnectSelChanged();
            }
        }

        /// <summary>
        /// Enter accepts the dialog from any edit field; the OK handler ignores its arguments, so
        /// nulls are passed. The DLL path field is recognised by its Tag, and its tooltip follows
        /// the typed text.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter

            if (e.Key == Key.Return)
            {
                PART_buttonOk_Click(null, null);
            }

            TextEdit textEdit = sender as TextEdit;
            if (textEdit != null)
            {
                if ((string)textEdit.Tag == "tagEditDllPath")
                    SetDllPathTooltip(textEdit.Text);
            }
        }

        /// <summary>
        /// The chosen file's folder is stored under the same FolderPathType slot that supplies
        /// InitialDirectory, so the next browse can start there.
        /// </summary>
        private void PART_buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Выбрать файл MS_ServerClientLib

            var window = new OpenFileDialog
            {
                FileName = "",
                Filter = "Модуль связи сервера ПЦН (*.dll)|*.dll|Все файлы (*.*)|*.*",
                InitialDirectory = Program.GetInitialFolderOrDefault(FolderPathType.FolderPathDirForModule),
                Title = "Открыть"
            };

            var result = window.ShowDialog(Program.CurrentWindow);
            if (result == true)
            {
                Program.Config.FolderPaths[(int) FolderPathType.FolderPathDirForModule] =
                    System.IO.Path.GetDirectoryName(window.FileName);

                DllPath = window.FileName;
                PART_textEditDllPath.Text = window.FileName;
                SetDllPathTooltip(window.FileName);
            }
        }

        /// <summary>
        /// A null or empty path shows instructions instead of the path.
        /// </summary>
        private void SetDllPathTooltip(string path)
        {
            // Tooltip для TextEdit с именем модуля связи

            if ( (path == null) || (path == "") )
            {
                PART_textEditDllPath.ToolTip = "Скопируйте файл MS_ServerClientLib_x_x.dll\nиз папки подключаемого сервера в папку конфигуратора.\nЕсли оставите данное поле незаполненным, поиск подходящего\nмодуля связи произойдёт при первом подключении\nперебором из доступных MS_ServerClientLib_x_x.dll в папке приложения";
                return;
            }

            PART_textEditDllPath.ToolTip = path;
        }

    }

    //=========================================================================================================================================

    // ReSharper disable once InconsistentNaming
    public class PcnConnect
    {
        public string Name { get; set; }                        // Имя
        public string Addr { get; set; }                        // Ip адрес TCP хоста
        public string Port { get; set; }                        // Порт TCP хоста (только цифры)
        public string User { get; set; }                        // Имя пользователя
        public string DllPath { get; set; }                     // Путь к библиотеке связи

        /// <summary>
        /// Every field starts as an empty string, so a new entry fills the dialog fields with empty
        /// text rather than null.
        /// </summary>
        public PcnConnect()
        {
            Name = "";
            Addr = "";
            Port = "";
            User = "";
            DllPath = "";
        }
    }
}
