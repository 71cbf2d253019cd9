/*
 * A plain record for one news entry: a numeric id, the date as text, the HTML body, and whether it
 * has been seen.
 */
using Newtonsoft.Json.Linq;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SharpLib
{
    // Информация об обновлении прибора.
    public class MirevelDeviceNewsItem
    {
        // ID новости.
        public uint Id { get; set; }
        // Дата новости.
        public string Date { get; set; }
        // Тело новости.
        public string Html { get; set; }
        // Флаг просмотра новости.
        public bool HaveSeen { get; set; }
        // Конструктор.
        public MirevelDeviceNewsItem()
        {
        }
        // Конструктор.
        public MirevelDeviceNewsItem(uint id, string date, string newsHtml, bool haveSeen)
        {
            Id = id;
            Date = date;
            Html = newsHtml;
            // Convert fills haveSeen from the item with the same id already held for that device
            // type, so the flag survives a re-parse.
            HaveSeen = haveSeen;
        }
    }
}
