/*
 * Supplies WPF Image elements for shared button and menu icons and for five signal level pictures.
 * Each is built by ResourcesWpf.LoadImage from a component resource path in the SharpLib assembly.
 */
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Общие значки интерфейса. Каждое свойство возвращает новый Image (элемент может иметь
    /// только одного родителя, например MenuItem.Icon), картинка - ресурс src/SharpLib/Images/.
    /// </summary>
    public static class GuiImages
    {
        /// <summary>
        /// Prefix of the resource path; each property appends its file name, e.g. "icon.add.png"
        /// gives "/SharpLib;component/Images/icon.add.png".
        /// </summary>
        private const string IMAGE_PATH = "/SharpLib;component/Images/";

        // Кнопки и меню
        public static Image IconAdd { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.add.png"); } }
        public static Image IconDelete { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.delete.png"); } }
        /// <summary>
        /// Separate picture file from the plain delete icon, loaded the same way.
        /// </summary>
        public static Image IconDeleteLight { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.delete.light.png"); } }
        public static Image IconRefresh { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.refresh.png"); } }
        public static Image IconSettings { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.settings.png"); } }
        public static Image IconPrevious { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.previous.png"); } }
        public static Image IconNext { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.next.png"); } }
        public static Image IconBluetooth { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "icon.bluetooth.png"); } }

        // Уровень сигнала, 20..100 %
        public static Image Lvl020 { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "lvl020.png"); } }
        public static Image Lvl040 { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "lvl040.png"); } }
        public static Image Lvl060 { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "lvl060.png"); } }
        public static Image Lvl080 { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "lvl080.png"); } }
        /// <summary>
        /// The file name carries the percent in three digits, so 100 % is lvl100.png and 20 % is
        /// lvl020.png. No picture exists for 0 %.
        /// </summary>
        public static Image Lvl100 { get { return ResourcesWpf.LoadImage(IMAGE_PATH + "lvl100.png"); } }
    }
}
