using System.Collections.Generic;
using SharpLib.BackSide;

namespace SharpLib
{
    /// <summary>
    /// Операторы сотовой связи программы: список из файла CellProvidersFile, который правится в
    /// окне WindowProviders
    /// </summary>
    public static class ThisAppCellProviders
    {
        private static List<CellProvider> _providersColl;

        /// <summary>
        /// Список операторов; загружается из файла при первом обращении
        /// </summary>
        public static List<CellProvider> ProvidersColl
        {
            get
            {
                if (_providersColl == null)
                {
                    Load();
                }
                return _providersColl;
            }
        }

        /// <summary>
        /// Загрузка списка из файла; без файла (или с поврежденным) - копии CellProviderTypes.List
        /// </summary>
        public static void Load()
        {
            _providersColl = CellProvidersFile.Load();
            if (_providersColl == null)
            {
                _providersColl = new List<CellProvider>();
                foreach (CellProvider item in CellProviderTypes.List)
                {
                    _providersColl.Add(new CellProvider(item.Id, item.Name, item.IconFile, item.Ussd, item.Login, item.Pass, item.Apn, item.UssdSelfNumber));
                }
            }
        }

        /// <summary>
        /// Id для нового оператора: на 1 больше наибольшего в списке
        /// </summary>
        public static int GetNextId()
        {
            int id = 0;
            foreach (CellProvider provider in ProvidersColl)
            {
                if (provider.Id >= id)
                {
                    id = provider.Id + 1;
                }
            }
            return id;
        }

        /// <summary>
        /// Запись оператора в файл: заменяет в файле оператора с тем же Id или добавляется к списку.
        /// Список ProvidersColl не меняется (окно добавляет нового оператора в него само, после
        /// записи).
        /// </summary>
        public static bool ProviderConfigSave(CellProvider provider)
        {
            List<CellProvider> providers = new List<CellProvider>();
            bool found = false;
            foreach (CellProvider item in ProvidersColl)
            {
                if (item.Id == provider.Id)
                {
                    providers.Add(provider);
                    found = true;
                }
                else
                {
                    providers.Add(item);
                }
            }
            if (!found)
            {
                providers.Add(provider);
            }
            return CellProvidersFile.Save(providers);
        }

        /// <summary>
        /// Удаление оператора из списка и из файла
        /// </summary>
        public static bool ProviderConfigDelete(CellProvider provider)
        {
            ProvidersColl.Remove(provider);
            return CellProvidersFile.Save(ProvidersColl);
        }
    }
}
