/*
 * Wraps XmlSerializer to read and write whole objects as UTF-8 XML files. Both methods catch every
 * exception, log it through Program.TraceMod and report failure as null or false, so callers check
 * the result and do not need to catch anything.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Сохранение и загрузка объектов в XML (XmlSerializer)
    /// </summary>
    public static class Xmler
    {
        /// <summary>
        /// Загрузка объекта типа type из файла; null, если файла нет или он поврежден
        /// </summary>
        public static object LoadSerialize(string fileName, Type type)
        {
            try
            {
                // A missing file returns null without a log entry; a file that cannot be read is
                // logged, but the caller gets null in both cases.
                if (!File.Exists(fileName))
                    return null;

                // If the file's root does not match type, Deserialize throws, and the catch below
                // turns that into null.
                XmlSerializer serializer = new XmlSerializer(type);
                using (StreamReader reader = new StreamReader(fileName, Encoding.UTF8))
                {
                    return serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, "Xmler", "Ошибка загрузки " + fileName + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Сохранение объекта в файл; false при ошибке
        /// </summary>
        public static bool SaveSerialize(string fileName, object obj)
        {
            try
            {
                // For a bare file name GetDirectoryName gives an empty string, so no folder is
                // created and the file is written in the current directory.
                string dir = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Uses the runtime type of obj, so a null obj throws here and the method returns
                // false.
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                // The false argument overwrites any existing file instead of appending to it.
                using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    serializer.Serialize(writer, obj);
                }
                return true;
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, "Xmler", "Ошибка сохранения " + fileName + ": " + ex.Message);
                return false;
            }
        }
    }
}
