using System.Collections.Generic;
using System.IO;

namespace SharpLib.BackSide
{
    /// <summary>
    /// Файл списка операторов сотовой связи в папке программы (XML, поставляется с программой)
    /// </summary>
    public static class CellProvidersFile
    {
        public const string FILE_NAME = "CellProviders.xml";

        public static string FileName
        {
            get { return Path.Combine(Program.DirName, FILE_NAME); }
        }

        /// <summary>
        /// Список из файла; null, если файла нет или он поврежден
        /// </summary>
        public static List<CellProvider> Load()
        {
            return (List<CellProvider>)Xmler.LoadSerialize(FileName, typeof(List<CellProvider>));
        }

        public static bool Save(List<CellProvider> providers)
        {
            return Xmler.SaveSerialize(FileName, providers);
        }
    }
}
