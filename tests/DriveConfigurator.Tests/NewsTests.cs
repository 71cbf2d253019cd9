/*
 * Checks how MirevelNewsManager turns an update page built in memory into news lists for each
 * device type. It also checks how the manager tracks which items were seen, keeps them across
 * SaveAll and a new manager, and refuses pages it cannot read. Row and Page build the HTML, and
 * Ids and Show read and mark items the way the news window does. UseNewDir points the static
 * Program.DirName at a directory from TestDirs.Make before each manager is made, since a new
 * manager reads what SaveAll wrote there. The Program collection keeps xUnit from running this
 * class alongside other classes that set the same static.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// MirevelNewsManager on an update page made here (no page is fetched)
    /// </summary>
    [Collection("Program")]
    public class NewsTests
    {
        /// <summary>
        /// Two types that the rows name, and one that no row names, so that an empty list can be
        /// checked.
        /// </summary>
        private const MirevelDeviceTyp SIBIR = MirevelDeviceTyp.Sibir_100;
        private const MirevelDeviceTyp MIRAG = MirevelDeviceTyp.Mirag_T4_04;
        private const MirevelDeviceTyp QUIET = MirevelDeviceTyp.Mirag_M8_03;

        private static readonly List<MirevelDeviceTyp> TYPES = new List<MirevelDeviceTyp> { SIBIR, MIRAG, QUIET };

        /// <summary>A row of the page's news table, one tag a line: date, device names, body with the item's id</summary>
        private static string Row(uint id, string date, string devices, string text)
        {
            // Each tag sits on its own line, and the first test strips these newlines to show that
            // parsing does not need them. The devices cell may name several types separated by a
            // comma. The item's id travels in the row only through the news_item_ prefix of the
            // paragraph id.
            return "<tr>\n<td><span>" + date + "</span></td>\n<td>" + devices + "</td>\n<td><p id=\"news_item_" + id + "\">" + text + "</p></td>\n</tr>";
        }

        /// <summary>The update page, newest rows first</summary>
        private static string Page(params string[] rows)
        {
            // Rows are joined in the order given, so callers pass the newest first, as the page
            // lists them.
            return "<html><body><h1>Обновления</h1><div class=\"news-list\"><table class=\"news\">\n"
                + string.Join("\n", rows) + "\n</table></div></body></html>";
        }

        /// <summary>
        /// Row 3 belongs to both named types, and its body holds an inner anchor tag, so the test
        /// can check that the body HTML is stored unchanged. Row 2 is for the first type only, and
        /// row 1 for the second only.
        /// </summary>
        private static readonly string ROW_3 = Row(3, "03.03.2024", "Sibir 100, Mirag T4-04", "Версия 3: <a href=\"http://127.0.0.1/v3\">описание</a>");
        private static readonly string ROW_2 = Row(2, "02.02.2024", "Sibir 100", "Версия 2");
        private static readonly string ROW_1 = Row(1, "01.01.2024", "Mirag T4-04", "Версия 1");

        private static uint[] Ids(MirevelNewsManager manager, MirevelDeviceTyp typ)
        {
            // Ids come back in stored order, which is oldest first once Convert has reversed the
            // page.
            return manager.Search(typ).Items.Select(x => x.Id).ToArray();
        }

        /// <summary>What the news window does when it shows a type's news</summary>
        private static void Show(MirevelNewsManager manager, MirevelDeviceTyp typ)
        {
            // InitIndex runs before the items are marked, as in the window. Marking every item of
            // the type as seen is what makes IsNew turn false for it.
            manager.InitIndex(typ);
            foreach (MirevelDeviceNewsItem item in manager.Search(typ).Items)
                item.HaveSeen = true;
        }

        private static void UseNewDir()
        {
            // A directory separator is appended to the path. Managers made afterwards save and
            // load their news under this directory.
            Program.DirName = TestDirs.Make() + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void ConvertKeepsItemsPerDeviceTypeAndSeenFlagsAcrossRefresh()
        {
            UseNewDir();
            MirevelNewsManager manager = new MirevelNewsManager(TYPES);
            Assert.True(manager.Convert(Page(ROW_3, ROW_2, ROW_1)));

            // Page order reversed: the newest item is last, where InitIndex points
            Assert.Equal(new uint[] { 2, 3 }, Ids(manager, SIBIR));
            // Row 3 names both types, so it is in both lists. Sibir gets rows 3 and 2, reversed to
            // 2, 3. Mirag gets rows 3 and 1, reversed to 1, 3.
            Assert.Equal(new uint[] { 1, 3 }, Ids(manager, MIRAG));
            // No row names this type, so Search still returns an entry, with an empty item list.
            Assert.Empty(manager.Search(QUIET).Items);
            MirevelDeviceNewsItem newest = manager.Search(SIBIR).Items[1];
            Assert.Equal("03.03.2024", newest.Date);
            Assert.Equal("Версия 3: <a href=\"http://127.0.0.1/v3\">описание</a>", newest.Html);

            // The newest item is unseen, so the type counts as new.
            Assert.True(manager.IsNew(SIBIR));
            Assert.False(manager.IsHaveSeen(SIBIR, 3));
            Assert.False(manager.IsNew(QUIET));
            // InitIndex on an empty list leaves the index at 0.
            manager.InitIndex(QUIET);
            Assert.Equal(0, manager.Search(QUIET).ItemIndex);

            Show(manager, SIBIR);
            // With two items, InitIndex points at index 1, the last and newest.
            Assert.Equal(1, manager.Search(SIBIR).ItemIndex);
            Assert.False(manager.IsNew(SIBIR));
            Assert.True(manager.IsHaveSeen(SIBIR, 3));
            // Seen flags belong to each type's own item objects. Item 3 seen under Sibir is still
            // unseen under Mirag, which keeps Mirag new.
            Assert.False(manager.IsHaveSeen(MIRAG, 3));
            Assert.True(manager.IsNew(MIRAG));

            // A refreshed page with one more item: the seen ones stay seen
            Assert.True(manager.Convert(Page(Row(4, "04.04.2024", "Sibir 100", "Версия 4"), ROW_3, ROW_2, ROW_1)));
            // The refresh puts the new item at the end and keeps the seen flags of the ids already
            // held. The unseen item 4 makes Sibir new again.
            Assert.Equal(new uint[] { 2, 3, 4 }, Ids(manager, SIBIR));
            Assert.True(manager.IsNew(SIBIR));
            Assert.True(manager.IsHaveSeen(SIBIR, 3));
            Assert.False(manager.IsHaveSeen(SIBIR, 4));
            manager.InitIndex(SIBIR);
            // There are three items now, so the index points at 2.
            Assert.Equal(2, manager.Search(SIBIR).ItemIndex);

            // The same page with each tag right after the last one, its rows closed by </tbody>
            string compact = Page(ROW_3, ROW_2, ROW_1).Replace("\n", "").Replace("</table>", "</tbody></table>");
            // Parsing needs neither the newlines nor a bare </table> right after the last row.
            Assert.True(manager.Convert(compact));
            // This page has no row 4, so the Sibir list goes back to 2, 3: Convert rebuilds the
            // lists from what the page holds.
            Assert.Equal(new uint[] { 2, 3 }, Ids(manager, SIBIR));
            Assert.Equal("Версия 1", manager.Search(MIRAG).Items[0].Html);
        }

        [Fact]
        public void KeptNewsSurviveSaveAllAndAnUnreadablePageLeavesThemAsTheyWere()
        {
            UseNewDir();
            MirevelNewsManager manager = new MirevelNewsManager(TYPES);
            Assert.True(manager.Convert(Page(ROW_3, ROW_2, ROW_1)));
            Show(manager, SIBIR);
            // SaveAll writes the lists and their seen flags under DirName. The next constructor
            // reads them back without any Convert call.
            manager.SaveAll();

            MirevelNewsManager loaded = new MirevelNewsManager(TYPES);
            Assert.Equal(new uint[] { 2, 3 }, Ids(loaded, SIBIR));
            Assert.Equal(new uint[] { 1, 3 }, Ids(loaded, MIRAG));
            Assert.Equal("Версия 1", loaded.Search(MIRAG).Items[0].Html);
            // Every Sibir item was marked seen before saving, so Sibir is not new after loading;
            // the Mirag items were not marked.
            Assert.False(loaded.IsNew(SIBIR));
            Assert.True(loaded.IsNew(MIRAG));

            // One row whose paragraph has no news_item_ id, and one row with no body cell at all.
            string noId = "<tr>\n<td><span>05.05.2024</span></td>\n<td>Sibir 100</td>\n<td><p>Версия 5</p></td>\n</tr>";
            string noBody = "<tr>\n<td><span>05.05.2024</span></td>\n<td>Sibir 100</td>\n</tr>";
            // Each of these makes Convert return false: a page without the news table, a page with
            // either bad row beside a good one, and an empty string.
            Assert.False(loaded.Convert("<html><body>Сайт на обслуживании</body></html>"));
            Assert.False(loaded.Convert(Page(noId, ROW_3)));
            Assert.False(loaded.Convert(Page(ROW_3, noBody)));
            Assert.False(loaded.Convert(""));
            // After the failed calls, the lists and seen flags are still what was loaded.
            Assert.Equal(new uint[] { 2, 3 }, Ids(loaded, SIBIR));
            Assert.Equal(new uint[] { 1, 3 }, Ids(loaded, MIRAG));
            Assert.False(loaded.IsNew(SIBIR));
        }

        [Fact]
        public void WorkerLoopEndsWhenItsThreadIsStopped()
        {
            // The news window's worker loop runs until IsRun turns false
            ModuleThreadBase thread = null;
            int finished = 0;
            // thread is declared before it is assigned so that the lambda can read its IsRun. The
            // loop checks the flag every 100 ms, so a stop takes effect after at most one sleep.
            thread = new ModuleThreadBase("NewsThread", () =>
            {
                while (true)
                {
                    Thread.Sleep(100);
                    if (thread.IsRun == false)
                        break;
                }
            });
            // Finished is counted with Interlocked so that the count is correct whichever thread
            // raises it.
            thread.Finished += (sender, data) => Interlocked.Increment(ref finished);
            thread.StartThread();
            // The wait spans several turns of the loop, so IsRun is checked while the body is
            // running.
            Thread.Sleep(300);
            Assert.True(thread.IsRun);
            thread.StopThread();
            // IsRun is already false when StopThread returns, and the loop ends after its current
            // sleep.
            Assert.False(thread.IsRun);
            // The test waits up to 20 × 50 ms, one second, for Finished, which must have fired
            // exactly once.
            for (int i = 0; i < 20 && finished == 0; i++)
                Thread.Sleep(50);
            Assert.Equal(1, finished);
        }
    }
}
