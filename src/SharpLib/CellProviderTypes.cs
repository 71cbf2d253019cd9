using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Известные программе типы операторов (значок и настройки по умолчанию). Из них строится
    /// список операторов программы, когда его файла нет, и при сбросе "По умолчанию".
    /// </summary>
    public static class CellProviderTypes
    {
        private static List<CellProvider> _list = new List<CellProvider>
        {
            // Порядок аргументов: Id, Name, IconFile, Ussd, Login, Pass, Apn, UssdSelfNumber
            new CellProvider(0, "Не указан", "provider.none.ico", "", "", "", "", ""),
            new CellProvider(1, "Оператор 1", "provider.1.ico", "*100#", "", "", "internet", ""),
            new CellProvider(2, "Оператор 2", "provider.2.ico", "*100#", "", "", "internet", ""),
            new CellProvider(3, "Оператор 3", "provider.3.ico", "*100#", "", "", "internet", ""),
            // Значок операторов, добавленных пользователем
            new CellProvider(4, "Другой", "provider.others.ico", "", "", "", "", ""),
        };

        public static List<CellProvider> List
        {
            get { return _list; }
        }
    }
}
