/*
 * Reads and clears a device module's event journal through Device and can save the events it reads
 * to a text file. Callers set Device, and optionally JournalBank and JournalMaxEvents. If a file
 * is wanted they call JournalWriterOpen, then JournalLoad or JournalClear, then
 * JournalWriterClose. JournalLoad requests events in batches, decodes each record with ParseRecord
 * into List, and passes the list to WriteEvents only after every batch has succeeded. Failures go
 * through Fail, which stores the text and sends a final status with progress -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Журнал (банк событий) модуля устройства: чтение, очистка и запись прочитанных событий в
    /// текстовый файл. Работает в рабочем потоке окна через открытое соединение Device; ход и
    /// итог операции передаются окну через поток (JournalStatus), текст ошибки - в JournalError.
    /// </summary>
    public class Journal
    {
        /// <summary>Число событий "все"</summary>
        private const int ALL_EVENTS = 65535;
        /// <summary>Событий в одном запросе чтения</summary>
        private const int READ_COUNT = 32;
        /// <summary>Папка файлов журналов в папке программы</summary>
        private const string DIR_NAME = "journal";

        /// <summary>
        /// Module address on the RS-485 line; it is sent with every device request and also goes
        /// into the file name.
        /// </summary>
        private int _rs485Adr;
        /// <summary>
        /// Used to post JournalStatus to the window and to check for a stop request.
        /// </summary>
        private ModuleThreadBase _thread;
        private MirevelDeviceTyp _typ;
        /// <summary>
        /// Null until Device is set; JournalLoad and JournalClear call it without a null check, so
        /// it must be set first.
        /// </summary>
        private MirevelDeviceConnect _device;
        private int _journalBank;
        private int _journalMaxEvents;
        private string _journalError;
        private List<JournalLogEvent> _list;
        /// <summary>
        /// Open only between JournalWriterOpen and JournalWriterClose; while it is null,
        /// JournalLoad does not write a file.
        /// </summary>
        private TextWriter _writer;

        /// <summary>
        /// Открытое соединение с устройством
        /// </summary>
        public MirevelDeviceConnect Device
        {
            get { return _device; }
            set { _device = value; }
        }

        public int JournalBank
        {
            get { return _journalBank; }
            set { _journalBank = value; }
        }

        /// <summary>
        /// Сколько событий читать с начала журнала; ALL_EVENTS - все
        /// </summary>
        public int JournalMaxEvents
        {
            get { return _journalMaxEvents; }
            set { _journalMaxEvents = value; }
        }

        /// <summary>
        /// Текст ошибки последней операции
        /// </summary>
        public string JournalError
        {
            get { return _journalError; }
        }

        /// <summary>
        /// События, прочитанные последним JournalLoad (после очистки - пусто)
        /// </summary>
        public List<JournalLogEvent> List
        {
            get { return _list; }
        }

        public Journal(int rs485Adr, ModuleThreadBase thread, MirevelDeviceTyp typ)
        {
            _rs485Adr = rs485Adr;
            _thread = thread;
            _typ = typ;
            _device = null;
            _journalBank = 0;
            _journalMaxEvents = ALL_EVENTS;
            _journalError = "";
            _list = new List<JournalLogEvent>();
            _writer = null;
        }

        /// <summary>
        /// Открывает файл, в который JournalLoad пишет прочитанные события:
        /// папка программы\journal\тип_адрес_дата_время.txt
        /// </summary>
        public bool JournalWriterOpen()
        {
            // Closing first keeps a repeated open from leaving the previous file open.
            JournalWriterClose();
            try
            {
                string dir = Path.Combine(Program.DirName, DIR_NAME);
                Directory.CreateDirectory(dir);
                // The timestamp has one-second resolution and the writer does not append. Two
                // opens for the same type and address within one second therefore write one file,
                // and the second replaces the first.
                string fileName = _typ.ToString() + "_" + _rs485Adr.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                _writer = new StreamWriter(Path.Combine(dir, fileName), false, Encoding.Default);
            }
            catch (Exception ex)
            {
                return Fail("Ошибка создания файла журнала: " + ex.Message);
            }
            return true;
        }

        public void JournalWriterClose()
        {
            if (_writer != null)
            {
                _writer.Close();
                _writer = null;
            }
        }

        /// <summary>
        /// Чтение событий журнала JournalBank с первого, не больше JournalMaxEvents, в List (и в
        /// открытый файл журнала)
        /// </summary>
        public bool JournalLoad()
        {
            // A fresh list on each call keeps List from mixing two reads. After a failure it holds
            // the events read so far.
            _list = new List<JournalLogEvent>();
            _thread.RaiseCallbackAsync(new JournalStatus(0, "Чтение журнала, банк " + _journalBank.ToString() + "..."));
            int total = 0;
            while (true)
            {
                int count = READ_COUNT;
                // With a limit, no request asks past it: a limit of 40 gives requests of 32 and
                // then 8. With ALL_EVENTS every request asks for 32.
                if (_journalMaxEvents != ALL_EVENTS)
                {
                    count = Math.Min(count, _journalMaxEvents - _list.Count);
                }
                if (count <= 0)
                {
                    break;
                }
                // WaitEvent(0) checks for a stop request without waiting, once before each
                // request.
                if (_thread.WaitEvent(0) == ThreadWaitResult.Break)
                {
                    return Fail("Операция прервана");
                }
                // The current list length is the start index. total comes back by reference and is
                // used as the bank's event count.
                List<byte[]> records = _device.JournalRead(_rs485Adr, _journalBank, _list.Count, count, ref total);
                if (records == null)
                {
                    return Fail(_device.LastError.Message);
                }
                foreach (byte[] record in records)
                {
                    JournalLogEvent logEvent = ParseRecord(record);
                    if (logEvent == null)
                    {
                        return Fail("Неверный формат события журнала " + (_list.Count + 1).ToString());
                    }
                    _list.Add(logEvent);
                }
                int expected = total;
                if (_journalMaxEvents != ALL_EVENTS)
                {
                    expected = Math.Min(total, _journalMaxEvents);
                }
                // An empty batch ends the loop even if fewer events than expected arrived. If
                // expected is 0 the loop ends here, so the percentage below never divides by zero.
                if ((records.Count == 0) || (_list.Count >= expected))
                {
                    break;
                }
                // Progress is held at 1 or more because 0 means waiting with no progress. With 40
                // expected and 32 read, it is 80.
                _thread.RaiseCallbackAsync(new JournalStatus(Math.Max(1, _list.Count * 100 / expected), "Чтение журнала, банк " + _journalBank.ToString() + ": " + _list.Count.ToString() + " из " + expected.ToString()));
            }
            // The file is written only after every batch succeeded; a failed or stopped read
            // writes nothing to it.
            if (_writer != null)
            {
                WriteEvents();
            }
            _thread.RaiseCallbackAsync(new JournalStatus(-1, "Прочитано событий: " + _list.Count.ToString()));
            return true;
        }

        /// <summary>
        /// Очистка журнала JournalBank в устройстве
        /// </summary>
        public bool JournalClear()
        {
            // List is emptied before the request, so it is empty afterwards even when clearing
            // fails.
            _list = new List<JournalLogEvent>();
            _thread.RaiseCallbackAsync(new JournalStatus(0, "Очистка журнала, банк " + _journalBank.ToString() + "..."));
            if (_device.JournalClear(_rs485Adr, _journalBank) == false)
            {
                return Fail(_device.LastError.Message);
            }
            _thread.RaiseCallbackAsync(new JournalStatus(-1, "Журнал очищен"));
            return true;
        }

        /// <summary>
        /// Ошибка операции: в JournalError и окну
        /// </summary>
        private bool Fail(string error)
        {
            _journalError = error;
            _thread.RaiseCallbackAsync(new JournalStatus(-1, error));
            return false;
        }

        /// <summary>
        /// Событие из байтов записи (раскладка - JournalRead в ProtoMsrv); null - неверный формат
        /// </summary>
        private static JournalLogEvent ParseRecord(byte[] record)
        {
            try
            {
                ByteList list = new ByteList(record);
                JournalLogEvent logEvent = new JournalLogEvent();
                // Record layout: a 4-byte counter, a 2-byte year, one byte each for month, day,
                // hour, minute and second. Then come the text and the GPS, each as a one-byte
                // length followed by that many UTF-8 bytes, so each is at most 255 bytes.
                logEvent.Counter = (int)list.GetByte32();
                // A counter of 0 marks an event without a number, so the export prints none.
                logEvent.PrependCounter = (logEvent.Counter != 0);
                int year = list.GetByte16();
                int month = list.GetByte8();
                int day = list.GetByte8();
                int hour = list.GetByte8();
                int minute = list.GetByte8();
                int second = list.GetByte8();
                logEvent.Time = String.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", day, month, year, hour, minute, second);
                logEvent.Text = Encoding.UTF8.GetString(list.GetBuffer(list.GetByte8()));
                logEvent.Gps = Encoding.UTF8.GetString(list.GetBuffer(list.GetByte8()));
                return logEvent;
            }
            catch (IndexOutOfRangeException)
            {
                // Only IndexOutOfRangeException becomes null; other exceptions are not caught
                // here.
                return null;
            }
        }

        /// <summary>
        /// Заголовок (журнал и банк) и строки событий: [номер ]время - текст[;  GPS]
        /// </summary>
        private void WriteEvents()
        {
            string name = "";
            // If several journals share the bank, the last match gives the name. If none matches,
            // the header shows empty quotes.
            foreach (MirevelDeviceModelConstJournal journal in MirevelDeviceModelConst.GetJournals(_typ))
            {
                if (journal.Bank == _journalBank)
                {
                    name = journal.Name;
                }
            }
            _writer.Write("'" + name + "', банк " + _journalBank.ToString() + ", событий: " + _list.Count.ToString() + "\r\n");
            foreach (JournalLogEvent logEvent in _list)
            {
                string str = logEvent.Time + " - " + logEvent.Text;
                if (logEvent.Gps != "")
                {
                    str += ";  " + logEvent.Gps;
                }
                if (logEvent.PrependCounter)
                {
                    str = logEvent.Counter.ToString() + " " + str;
                }
                _writer.Write(str + "\r\n");
            }
            // Flushing leaves the file complete on disk while the writer stays open for another
            // load.
            _writer.Flush();
        }
    }
}
