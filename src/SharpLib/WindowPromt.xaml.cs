using System.Windows;

namespace SharpLib
{
    /// <summary>
    /// Запрос значения у пользователя: строка (PART_textBox) или выбор из списка (PART_comboBox).
    /// Вызывающий заполняет PART_comboBox.Items / задает Text до ShowDialog и читает их после
    /// ShowDialog() == true.
    /// </summary>
    public partial class WindowPromt : Window
    {
        private bool _isComboBox;           // Режим выбора из списка
        private bool _isReadOnly;           // Ввод своего значения запрещен (только выбор из списка)

        // Запрос строки
        public WindowPromt(string title)
            : this(title, false, false)
        {
        }

        // isComboBox - выбор из списка PART_comboBox вместо строки;
        // isReadOnly - значение нельзя ввести вручную, только выбрать из списка (строку - не изменить)
        public WindowPromt(string title, bool isComboBox, bool isReadOnly)
        {
            _isComboBox = isComboBox;
            _isReadOnly = isReadOnly;

            InitializeComponent();

            Title = title;
            ShowInTaskbar = false;
            Window owner = Program.CurrentWindow;
            if ((owner != null) && owner.IsVisible)
            {
                Owner = owner;
            }

            if (_isComboBox)
            {
                PART_textBox.Visibility = Visibility.Collapsed;
                PART_comboBox.Visibility = Visibility.Visible;
                PART_comboBox.IsEditable = !_isReadOnly;
            }
            else
            {
                PART_textBox.IsReadOnly = _isReadOnly;
            }
        }

        // Введенное или выбранное значение
        public string Text
        {
            get { return _isComboBox ? PART_comboBox.Text : PART_textBox.Text; }
            set
            {
                if (_isComboBox)
                    PART_comboBox.Text = value ?? "";
                else
                    PART_textBox.Text = value ?? "";
            }
        }

        //	Window - события
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Предложенное значение выделяется, ввод с клавиатуры его заменяет
            if (_isComboBox)
            {
                PART_comboBox.Focus();
            }
            else
            {
                PART_textBox.Focus();
                PART_textBox.SelectAll();
            }
        }

        //	PART_okCancelControl - события
        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
