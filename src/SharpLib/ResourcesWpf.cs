using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SharpLib
{
    /// <summary>
    /// Загрузка картинок из ресурсов сборок (Build Action = Resource).
    ///
    /// Имя - путь к ресурсу относительно корня pack-URI приложения, разделители '\' или '/':
    ///   - картинки программы: @"Source\Controls\DeviceTree\Images\device.group.ico"
    ///     -> pack://application:,,,/Source/Controls/DeviceTree/Images/device.group.ico
    ///     (ресурс сборки приложения, файл src/DriveConfigurator/Source/Controls/DeviceTree/Images/);
    ///   - картинки библиотеки: "/SharpLib;component/Images/icon.add.png"
    ///     -> pack://application:,,,/SharpLib;component/Images/icon.add.png
    ///     (ресурс сборки SharpLib, файл src/SharpLib/Images/).
    /// Готовый URI "pack://..." используется как есть.
    /// </summary>
    public static class ResourcesWpf
    {
        private const string PACK_APPLICATION = "pack://application:,,,/";

        static ResourcesWpf()
        {
            // Схема pack регистрируется при первом обращении к PackUriHelper; до запуска
            // Application (например, из библиотечного кода) ее иначе может не быть.
            string scheme = System.IO.Packaging.PackUriHelper.UriSchemePack;
        }

        // Картинка из ресурса; если ресурса нет, возвращается Image без Source
        public static Image LoadImage(string name)
        {
            Image image = new Image();
            if (string.IsNullOrEmpty(name))
            {
                return image;
            }

            string uriText = name;
            if (!name.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
            {
                uriText = PACK_APPLICATION + name.Replace('\\', '/').TrimStart('/');
            }

            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(uriText, UriKind.Absolute);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                // Замороженная картинка доступна из любого потока и может использоваться многократно
                bitmap.Freeze();
                image.Source = bitmap;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("ResourcesWpf.LoadImage: '" + uriText + "': " + ex.Message);
            }
            return image;
        }
    }
}
