/*
 * Holds one device type's list of news items and an index of the current item. The typed
 * constructor starts with an empty list and index zero, while the parameterless one leaves Items
 * null until it is set.
 */
using Newtonsoft.Json.Linq;
using System.IO.Ports;
using System.Collections.ObjectModel;

namespace SharpLib
{
    // Новости устройства.
    public class MirevelDeviceNews
    {
        // Тип устройства.
        public MirevelDeviceTyp Typ { get; set; }
        // Новости.
        public ObservableCollection<MirevelDeviceNewsItem> Items { get; set; }
        // Индекс текущей новости.
        public int ItemIndex { get; set; }

        // Конструктор.
        public MirevelDeviceNews()
        {
        }
        // Конструктор.
        public MirevelDeviceNews(MirevelDeviceTyp typ)
        {
            Typ = typ;
            Items = new ObservableCollection<MirevelDeviceNewsItem>();
            ItemIndex = 0;
        }
    }
}
