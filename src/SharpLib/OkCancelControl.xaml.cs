using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Кнопки "ОК" (Enter) и "Отмена" (Esc) внизу окна.
    /// Окно подписывается в xaml: OkClick="OkClick" CancelClick="CancelClick".
    /// </summary>
    public partial class OkCancelControl : UserControl
    {
        // Нажата "ОК"
        public event RoutedEventHandler OkClick;
        // Нажата "Отмена"
        public event RoutedEventHandler CancelClick;

        public OkCancelControl()
        {
            InitializeComponent();
        }

        //	Кнопки - события
        private void PART_buttonOk_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventHandler handler = OkClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void PART_buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Без подписчика окно, открытое через ShowDialog, закрывается само (IsCancel)
            RoutedEventHandler handler = CancelClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
