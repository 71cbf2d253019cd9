/*
 * Keeps one news block per device type. On construction it loads each block from an XML file in an
 * "updates" folder under the program directory, and SaveAll writes every block back. Convert
 * parses a fetched HTML news page into a fresh set of blocks. It routes each table row to the
 * blocks whose device description appears in the row's category cell, and keeps seen flags from
 * the current blocks by id. The lookup helpers scan the blocks in order and act on the first one
 * with a matching type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.IO.Ports;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace SharpLib
{
    // Класс управления новостями устройств.
    public class MirevelNewsManager : ModuleNotifyBase
    {
        // Новости.
        private ObservableCollection<MirevelDeviceNews> _news;
        // Новости.
        public ObservableCollection<MirevelDeviceNews> News
        {
            get { return _news; }
            set { _news = value; }
        }
        // Список типов устройств.
        private List<MirevelDeviceTyp> _typList;
        // Конструктор.
        public MirevelNewsManager(List<MirevelDeviceTyp> typList)
        {
            _typList = typList;
            _news = new ObservableCollection<MirevelDeviceNews>();
            // Each entry of the list adds exactly one block, in list order, so a repeated type
            // yields repeated blocks.
            foreach (MirevelDeviceTyp typ in _typList)
            {
                MirevelDeviceNews block = null;
                string fileName = GetNewsFileName(typ);
                if (File.Exists(fileName))
                {
                    block = (MirevelDeviceNews)Xmler.LoadSerialize(fileName, typeof(MirevelDeviceNews));
                }
                // A missing file, or a load that yields null, falls back to an empty block for the
                // type.
                if (block == null)
                {
                    block = new MirevelDeviceNews(typ);
                }
                _news.Add(block);
            }
        }
        // Имя каталога для файлов обновлений.
        private string XML_DIR_NAME = "updates";
        // Возвращает полное имя каталога для файлов обновлений.
        private string GetNewsFileDir()
        {
            return Program.DirName + "\\" + XML_DIR_NAME;
        }
        // Создает полное имя файла для обновлениц.
        private string GetNewsFileName(MirevelDeviceTyp typ)
        {
            // The device description becomes the file name, so loading and saving find the same
            // file only while that description is unchanged.
            return GetNewsFileDir() + "\\" + MirevelDevices.GetDesc(typ) + ".xml";
        }
        // Сохраняет все новости.
        public void SaveAll()
        {
            string dir = GetNewsFileDir();
            // The folder is created here because the constructor only reads files that already
            // exist.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            foreach (MirevelDeviceNews block in _news)
            {
                Xmler.SaveSerialize(GetNewsFileName(block.Typ), block);
            }
        }
        // Ищет блок новостей для устройства по типу устройства.
        public MirevelDeviceNews Search(MirevelDeviceTyp typ)
        {
            foreach (MirevelDeviceNews block in _news)
            {
                if (block.Typ == typ) return block;
            }
            return null;
        }
        // Проверяет, что обновление просмотро по ID.
        public bool IsHaveSeen(MirevelDeviceTyp typ, uint id)
        {
            foreach (MirevelDeviceNews block in _news)
            {
                if (block.Typ == typ)
                {
                    foreach (MirevelDeviceNewsItem item in block.Items)
                    {
                        // The first item with the id decides the result. An unknown id or type
                        // counts as unseen, so news that first appears in Convert starts unseen.
                        if (item.Id == id) return item.HaveSeen;
                    }
                }
            }
            return false;
        }
        // Инициализирует индекс.
        public void InitIndex(MirevelDeviceTyp typ)
        {
            foreach (MirevelDeviceNews block in _news)
            {
                if (block.Typ == typ)
                {
                    block.ItemIndex = 0;
                    // Points at the last item, for example 5 items give index 4. After Convert
                    // that last item comes from the first table row.
                    if (block.Items.Count > 0) block.ItemIndex = block.Items.Count - 1;
                    break;
                }
            }
        }
        // Возвращает true если есть хоть одна непросмотренная новость, false - если таких новостей нет.
        public bool IsNew(MirevelDeviceTyp typ)
        {
            foreach (MirevelDeviceNews block in _news)
            {
                if (block.Typ == typ)
                {
                    foreach (MirevelDeviceNewsItem item in block.Items)
                    {
                        if (item.HaveSeen == false) return true;
                    }
                    // Only the first block of the type is checked, and an empty block reports no
                    // new news.
                    return false;
                }
            }
            return false;
        }
        // Парсинг новостей.
        public bool Convert(string html)
        {
            int pos = 0;
            // Only the text from the news-list div up to the first closing table tag is parsed.
            // Without it nothing changes and false is returned.
            string table = ExtensionString.GetBetween(html, "<div class=\"news-list\">", "</table>", ref pos);
            if (table == null) return false;

            pos = 0;
            // Results go into a separate collection and replace _news only at the end, so any
            // failed row returns false with the old news left intact.
            ObservableCollection<MirevelDeviceNews> news = new ObservableCollection<MirevelDeviceNews>();
            foreach (MirevelDeviceTyp typ in _typList)
            {
                MirevelDeviceNews block = new MirevelDeviceNews(typ);
                news.Add(block);
            }
            while (table.IndexOf("<tr", pos) >= 0)
            {
                // ExtractTag moves pos past each row's closing tag, so the loop ends once no
                // further "<tr" follows.
                string data = ExtractTag("tr", table, ref pos);
                if (data == null) return false;

                int pos_data = 0;
                // Each row must yield three cells in order: date cell, category cell, body cell.
                string td = ExtractTag("td", data, ref pos_data);
                if (td == null) return false;
                string cat = ExtractTag("td", data, ref pos_data);
                if (cat == null) return false;
                string body = ExtractTag("td", data, ref pos_data);
                if (body == null) return false;

                pos_data = 0;
                string date = ExtractTag("span", td, ref pos_data);
                if (date == null) return false;

                pos_data = 0;
                string bodyHtml = ExtractTag("p", body, ref pos_data);
                if (bodyHtml == null) return false;

                pos_data = 0;
                // The id comes from the first id attribute in the body cell. It must split on
                // underscores into exactly three parts, and the third is read as base 10, for
                // example "a_b_42" gives 42.
                string idStr = ExtensionString.GetBetween(body, "id=\"", "\">", ref pos_data);
                if (idStr == null) return false;
                string[] ids = ExtensionString.SplitEx(idStr, "_");
                if (ids.Length != 3) return false;
                uint id = ExtensionString.ToUInt32Ex(ids[2], 10);

                foreach (MirevelDeviceNews block in news)
                {
                    // A row goes to every block whose description occurs in the category text, so
                    // it can land in several blocks or in none.
                    if (cat.IndexOf(MirevelDevices.GetDesc(block.Typ)) >= 0)
                    {
                        // Inserting at 0 reverses table order. IsHaveSeen still reads the old
                        // _news, which is replaced only after the loop.
                        block.Items.Insert(0, new MirevelDeviceNewsItem(id, date, bodyHtml, IsHaveSeen(block.Typ, id)));
                    }
                }
            }
            _news = news;
            return true;
        }
        // Извлекает внутренную часть открывающего и закрывающего тега.
        private string ExtractTag(string tag, string html, ref int pos)
        {
            // Finds "<tag" from pos, then the next ">", then the next closing tag, and returns the
            // text between. For example, with "<p class=x>Hi</p>" and tag "p", the ">" is at 10
            // and "</p>" at 13, so the result is "Hi" and pos becomes 17.
            string startTag = "<" + tag;
            string endAngle = ">";
            string endTag = "</" + tag + ">";

            int _startTag = html.IndexOf(startTag, pos);
            if (_startTag < 0) return null;

            int _endAngle = html.IndexOf(endAngle, _startTag + startTag.Length);
            if (_endAngle <= 0) return null;

            int _endTag = html.IndexOf(endTag, _endAngle + endAngle.Length);
            if (_endTag <= 0) return null;
            // Empty content between the tags also returns null, so in Convert a single empty cell
            // fails the whole parse.
            if (_endTag <= _endAngle + endAngle.Length) return null;

            // The next search starts right after the closing tag.
            pos = _endTag + endTag.Length;
            return html.Substring(_endAngle + endAngle.Length, _endTag - (_endAngle + endAngle.Length));
        }
    }
}
