using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharpLib
{
    /// <summary>
    /// Поле ввода строки: обычное (PART_textBox) или пароль (PART_password, IsPassword="True").
    /// Focus() передает фокус клавиатуры в видимое поле; KeyUp и прочие события клавиатуры
    /// всплывают из поля, их можно подписывать на самом TextEdit.
    /// </summary>
    public partial class TextEdit : UserControl
    {
        private bool _isPassword;

        public TextEdit()
        {
            _isPassword = false;
            InitializeComponent();
        }

        // Текст обычного поля
        public string Text
        {
            get { return PART_textBox.Text; }
            set { PART_textBox.Text = value ?? ""; }
        }

        // Пароль; если поле не в режиме пароля - текст обычного поля
        public string PasswordText
        {
            get { return _isPassword ? PART_password.Password : PART_textBox.Text; }
            set
            {
                if (_isPassword)
                    PART_password.Password = value ?? "";
                else
                    PART_textBox.Text = value ?? "";
            }
        }

        // Режим пароля: ввод в скрытое поле PART_password
        public bool IsPassword
        {
            get { return _isPassword; }
            set
            {
                _isPassword = value;
                PART_textBox.Visibility = _isPassword ? Visibility.Collapsed : Visibility.Visible;
                PART_password.Visibility = _isPassword ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Фокус на самом элементе (вызов Focus()) переводится в поле ввода
            if (e.NewFocus == this)
            {
                if (_isPassword)
                    PART_password.Focus();
                else
                    PART_textBox.Focus();
                e.Handled = true;
            }
        }
    }
}
