/*
 * Draws tree items with a 16x16 image, the header text and gray text after it on one line. The
 * image and trailing text come from the Icon and AfterHeader dependency properties, which the
 * header template binds to through the enclosing item. The header text is bound to the header
 * content itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DriveConfigurator
{
    /// <summary>
    /// Элемент дерева с картинкой перед заголовком и текстом после него
    /// </summary>
    public class TreeViewItemEx : TreeViewItem
    {
        /// <summary>
        /// Image before the header; bound by the header template, so a change shows at once.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(TreeViewItemEx));

        /// <summary>
        /// Gray text after the header; null shows nothing.
        /// </summary>
        public static readonly DependencyProperty AfterHeaderProperty =
            DependencyProperty.Register("AfterHeader", typeof(string), typeof(TreeViewItemEx));

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string AfterHeader
        {
            get { return (string)GetValue(AfterHeaderProperty); }
            set { SetValue(AfterHeaderProperty, value); }
        }

        public TreeViewItemEx()
        {
            // Each item builds its own template in the constructor, so the header layout does not
            // depend on an outside style.
            HeaderTemplate = CreateHeaderTemplate();
        }

        /// <summary>
        /// Картинка, заголовок и серый текст после заголовка в одну строку
        /// </summary>
        private static DataTemplate CreateHeaderTemplate()
        {
            // The template content sits inside the item's header, so the first TreeViewItemEx
            // ancestor is the item being drawn.
            RelativeSource item = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TreeViewItemEx), 1);

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(Image.WidthProperty, 16.0);
            image.SetValue(Image.HeightProperty, 16.0);
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            image.SetBinding(Image.SourceProperty, new Binding("Icon") { RelativeSource = item });
            panel.AppendChild(image);

            FrameworkElementFactory header = new FrameworkElementFactory(typeof(TextBlock));
            // A path-less binding takes the header content itself, so the Header set on the item
            // is shown as text.
            header.SetBinding(TextBlock.TextProperty, new Binding());
            panel.AppendChild(header);

            FrameworkElementFactory after = new FrameworkElementFactory(typeof(TextBlock));
            after.SetValue(TextBlock.ForegroundProperty, Brushes.Gray);
            after.SetBinding(TextBlock.TextProperty, new Binding("AfterHeader") { RelativeSource = item });
            panel.AppendChild(after);

            return new DataTemplate { VisualTree = panel };
        }
    }
}
