/*
 * Holds one row of the configuration list: a category used for grouping, a caption, the editor
 * control kept in Content, and a comment. Only Comment and IsVisible raise change notifications.
 */
using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace
namespace SharpLib
{
    // ReSharper disable once InconsistentNaming
    public class ConfgListItem: ModuleNotifyBase
    {
        private Visibility _isVisible;
        private string _comment;

        //-------------------------------------------------

        public string Category { get; set; }    // Категория
        public string Name { get; set; }        // Имя
        public object Content { get; set; }     // Элемент DataTemplate
        public string Comment                   // Коментарий
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Reads and writes through the TextBox held in Content. For any other kind of content, the
        /// getter returns an empty string and the setter does nothing.
        /// </summary>
        public string Text                      // Строка из Content для TextBox
        {
            get
            {
                TextBox textBox = Content as TextBox;
                if (textBox != null)
                    return textBox.Text;
                return "";
            }
            set
            {
                TextBox textBox = Content as TextBox;
                if (textBox != null)
                    textBox.Text = value;
            }
        }

        /// <summary>
        /// Bindings see changes here because the setter raises a notification.
        /// </summary>
        public Visibility IsVisible             // Видимость элеменат списка
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Every new item starts visible, and the comment is stored without raising a change
        /// notification.
        /// </summary>
        public ConfgListItem(string category, string name, object content, string comment = "")
        {
            _isVisible = Visibility.Visible;

            Category = category;
            Name = name;
            Content = content;
            _comment = comment;
        }
    }
}
