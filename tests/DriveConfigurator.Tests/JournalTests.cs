using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DeviceStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Journal against the panel stand-in holding journal records, on 127.0.0.1
    /// </summary>
    [Collection("Program")]
    public class JournalTests
    {
        private const MirevelDeviceTyp TYP = MirevelDeviceTyp.Mirag_DT_03;
        private const uint SERIAL = 777;
        private const string PASS = "1357";

        /// <summary>
        /// A journal over a connected device; its statuses are collected as they are raised
        /// </summary>
        private static Journal Open(PanelStandIn panel, List<JournalStatus> statuses)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // The ModuleThreadBase is built with no current synchronization context; the caller's
            // context is put back right after.
            SynchronizationContext.SetSynchronizationContext(null);
            ModuleThreadBase thread = new ModuleThreadBase("JournalTests", delegate { });
            SynchronizationContext.SetSynchronizationContext(context);
            // Statuses arrive in the order they are raised; the tests read the last one for the
            // final progress and message.
            thread.Callback += delegate(object sender, object data) { statuses.Add((JournalStatus)data); };

            MirevelDeviceConnect device = new MirevelDeviceConnect("127.0.0.1", panel.StartTcp(0).ToString(), PASS, TYP, SERIAL);
            Assert.True(device.Connect(TYP, SERIAL, thread.EventInterruptThread), device.LastError.Message);
            Journal journal = new Journal(0, thread, TYP);
            journal.Device = device;
            return journal;
        }

        [Fact]
        public void ReadGivesBankRecordsInOrderIntoListAndFileAndStopsAtMaxEvents()
        {
            string dir = TestDirs.Make();
            Program.DirName = dir;
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                DateTime time = new DateTime(2024, 3, 9, 8, 5, 0);
                // A record in bank 0, which must not show up when bank 2 is read.
                panel.AddJournalRecord(0, 1, time, "Другой банк", "");
                // More records than one read request takes
                for (int i = 0; i < 40; i++)
                {
                    // The first record has counter 0 and each later one 500+i; even i carries a
                    // GPS text, so record 39 has counter 539 and no GPS.
                    panel.AddJournalRecord(2, (uint)(i == 0 ? 0 : 500 + i), time.AddSeconds(i), "Событие " + i, i % 2 == 0 ? "55.7512N 37.6184E" : "");
                }
                List<JournalStatus> statuses = new List<JournalStatus>();
                Journal journal = Open(panel, statuses);

                // The writer is opened before loading, so the records also go to a file under the
                // journal folder.
                Assert.True(journal.JournalWriterOpen());
                journal.JournalBank = 2;
                Assert.True(journal.JournalLoad(), journal.JournalError);
                journal.JournalWriterClose();

                Assert.Equal(40, journal.List.Count);
                Assert.Equal("09.03.2024 08:05:00", journal.List[0].Time);
                Assert.Equal("Событие 0", journal.List[0].Text);
                Assert.Equal("55.7512N 37.6184E", journal.List[0].Gps);
                // A record with counter 0 is shown without the counter, and one with counter 539
                // shows it in front.
                Assert.False(journal.List[0].PrependCounter);
                Assert.Equal("09.03.2024 08:05:39", journal.List[39].Time);
                Assert.Equal("Событие 39", journal.List[39].Text);
                Assert.Equal("", journal.List[39].Gps);
                Assert.Equal(539, journal.List[39].Counter);
                Assert.True(journal.List[39].PrependCounter);
                // Progress -1 in the last status marks the end of the read.
                Assert.Equal(-1, statuses[statuses.Count - 1].Progress);

                string[] files = Directory.GetFiles(Path.Combine(dir, "journal"));
                string[] lines = File.ReadAllLines(Assert.Single(files));
                // One heading line plus one line per record: 1 + 40 = 41.
                Assert.Equal(41, lines.Length);
                Assert.Equal("'Телеметрия', банк 2, событий: 40", lines[0]);
                Assert.Equal("09.03.2024 08:05:00 - Событие 0;  55.7512N 37.6184E", lines[1]);
                Assert.Equal("539 09.03.2024 08:05:39 - Событие 39", lines[40]);

                // With a limit of 35 the read stops after the first 35 records of the bank.
                journal.JournalMaxEvents = 35;
                Assert.True(journal.JournalLoad(), journal.JournalError);
                Assert.Equal(35, journal.List.Count);
                Assert.Equal("Событие 34", journal.List[34].Text);
            }
        }

        [Fact]
        public void ClearEmptiesBankOnPanelAndPanelErrorIsReportedThroughStatus()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                panel.AddJournalRecord(0, 1, DateTime.Now, "Рабочая", "");
                panel.AddJournalRecord(1, 2, DateTime.Now, "Сервисная", "");
                List<JournalStatus> statuses = new List<JournalStatus>();
                Journal journal = Open(panel, statuses);

                journal.JournalBank = 1;
                // Clearing bank 1 leaves bank 0's record on the panel.
                Assert.True(journal.JournalClear(), journal.JournalError);
                Assert.Empty(panel.GetJournal(1));
                Assert.Single(panel.GetJournal(0));
                Assert.True(journal.JournalLoad(), journal.JournalError);
                Assert.Empty(journal.List);

                // A Mirag DT keeps banks 0..3 only
                journal.JournalBank = 7;
                // The load fails, and the same message is given both by JournalError and by the
                // last status, which carries progress -1.
                Assert.False(journal.JournalLoad());
                Assert.Equal("Журнала с банком 7 нет", journal.JournalError);
                JournalStatus last = statuses[statuses.Count - 1];
                Assert.Equal(-1, last.Progress);
                Assert.Equal(journal.JournalError, last.Message);
            }
        }
    }
}
