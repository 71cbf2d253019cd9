/*
 * Edits one device model's object name, phone number and, where the model supports it, its link
 * password. The edits are copied back into the model when the dialog closes. SaveUIParams checks
 * each field's length separately and skips only the over-long ones. The password write button
 * instead confirms with the user, stores the text in LinkPassNew and raises LinkPassWriteRequest
 * for the caller to act on after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
	public partial class WindowParameters : Window
	{
        #region Public members
        /// <summary>
        /// True only after the user confirmed a password write. The new value then sits in the
        /// model's LinkPassNew, not in LinkPassSet.
        /// </summary>
        public bool LinkPassWriteRequest
        {
            get
            {
                return _linkPassWriteRequest;
            }
        }

        public bool SerialWriteRequest
        {
            get
            {
                return _serialWriteRequest;
            }
        }

        // Constructor
        public WindowParameters(MirevelDeviceModel model)
        {
            _model = model;

            _linkPassWriteRequest = false;
            _serialWriteRequest = false;

            // Initialize window UI
            this.InitializeComponent();

            // Ownership
            this.Owner = Program.CurrentWindow;

            // Windows properties
            this.ShowInTaskbar = false;
        }
        #endregion

        #region Private members

        /// <summary>
        /// Доступ к данным и свойствам.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PART_textBoxObjName.Text = _model.ObjName;
            PART_textBoxPhone.Text = _model.TelNum;

            // Hidden, unlike Collapsed, keeps the row's space, so the layout does not shift for
            // models without a password.
            if (_model.LinkPassIsSupported())
                PART_textBoxLinkPass.Text = _model.LinkPassGet();
            else
                PART_stackPanelPass.Visibility = System.Windows.Visibility.Hidden;

            // The data-channel phone row is hidden for this device type, but SaveUIParams still
            // copies its text into TelNum.
            if (_model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                PART_stackPanelDataCh.Visibility = System.Windows.Visibility.Hidden;

            // Because the device has no field "SN" or no ability to read it - hide this control.
            PART_stackPanelSn.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Процедура события записи значения пароля на связь.
        /// </summary>
        private void buttonLinkPassWrite_Click(object sender, RoutedEventArgs e)
        {
            // An accepted password has 2 to 8 characters: "ab" passes, while "a" and "abcdefghi"
            // are rejected without writing.
            if (PART_textBoxLinkPass.Text.Length > 8)
            {
                WindowMessageBox.ShowWarning("Превышение допустимой длины строки 'Пароль на связь', более 8 символов.\nПараметр не будет записан.");
                return;
            }
            if (PART_textBoxLinkPass.Text.Length < 2)
            {
                WindowMessageBox.ShowWarning("Длина строки 'Пароль на связь' должна быть не менее 2 символов.\nПараметр не будет записан.");
                return;
            }

            String requstText = "После изменения пароля устройство станет недоступным для всех кто использует прежний пароль.\nЗаписать пароль на связь?";
            // PCN-connected devices get a longer prompt with follow-up steps in place of the
            // default question.
            if (_model.ConnectTyp == DeviceConnectTyp.Pcn)
                requstText = "После изменения пароля устройство станет недоступным для всех кто использует прежний пароль.\n\nПосле завершения операции необходимо:\n1. Сменить пароль на связь в карточке устройства Администратора ПЦН\n2. Перезагрузить устройство\n\nЗаписать пароль на связь?";

            if (WindowMessageBox.ShowQuestion(requstText) == MessageBoxResult.Yes)
            {
                // Set before SaveUIParams so that its password branch is skipped and LinkPassSet
                // does not overwrite the value just placed in LinkPassNew.
                _linkPassWriteRequest = true;
                _model.LinkPassNew = PART_textBoxLinkPass.Text;

                SaveUIParams();

                DialogResult = true;
            }
        }

        /// <summary>
        /// Процедура события записи значения серийного номера устройства.
        /// </summary>
        private void PART_buttonSnWrite_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Процедура события проверки значения серийного номера устройства.
        /// </summary>
        private void PART_buttonSnRestore_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Процедура сохранения данных с интерфейса.
        /// </summary>
        private void SaveUIParams()
        {
            // Each field is checked on its own. An over-long name only shows a warning and keeps
            // the old value, while the phone is still saved.
            if (PART_textBoxObjName.Text.Length > 128)
                WindowMessageBox.ShowWarning("Превышение допустимой длины строки 'Имя объекта', более 128 символов.\nПараметр не будет сохранен.");
            else
                _model.ObjName = PART_textBoxObjName.Text;

            if (PART_textBoxPhone.Text.Length > 30)
                WindowMessageBox.ShowWarning("Превышение допустимой длины строки 'Номер телефона дозвона по DATA каналу', более 30 символов.\nПараметр не будет сохранен.");
            else
                _model.TelNum = PART_textBoxPhone.Text;

            if (_model.LinkPassIsSupported() && !_linkPassWriteRequest)
            {
                // Only the 8-character maximum is checked on this path. The 2-character minimum
                // applies only to the explicit write button.
                if (PART_textBoxLinkPass.Text.Length > 8)
                {
                    WindowMessageBox.ShowWarning("Превышение допустимой длины строки 'Пароль на связь', более 8 символов.\nПараметр не будет сохранен.");
                    return;
                }

                _model.LinkPassSet(PART_textBoxLinkPass.Text);
            }
        }

        /// <summary>
        /// Процедура события записи всех параметров и закрытия окна.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with a true result even when SaveUIParams skipped a field after a
            // warning.
            SaveUIParams();

            DialogResult = true;
        }
        #endregion

        #region Variables
        private bool _linkPassWriteRequest;
        private bool _serialWriteRequest;
        private MirevelDeviceModel _model;
        #endregion
	}
}
