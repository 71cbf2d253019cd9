/*
 * Checks that Program saves its configuration and reads it back, and that a damaged file is
 * replaced by defaults while a log is still created. It also checks ByteList's byte layout,
 * SortableObservableCollection's sort, and the enum-text and number-parsing helpers. Tests that
 * touch Program's static state share the "Program" collection so they never run in parallel, and
 * each uses a new temporary folder from TestDirs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Tests that change Program's static state run one at a time.
    /// </summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection
    {
    }

    [Collection("Program")]
    public class FoundationTests
    {
        [Fact]
        public void ConfigSavedByProgramIsLoadedBackAtInit()
        {
            string dir = TestDirs.Make();
            // DirName is set before Init so the config and log files go to this test's own folder.
            Program.DirName = dir;
            Program.Init();
            Program.Config.SbinPath = @"C:\fw\panel.sbin";
            // A negative count is stored to show that values outside the default range survive the
            // save and load.
            Program.Config.DeviceIOAttempts = -1;
            Program.Config.ConnectTypStr = DeviceConnectTyp.Rs232.ToText();
            Program.Config.FolderPaths[(int)FolderTypes.FolderSaveKeys] = dir;
            Program.Config.PrefNews.Width = 640;
            Assert.True(Program.SaveConfig());

            // The second Init reads back the file that SaveConfig just wrote.
            Program.Init();

            Assert.Equal(@"C:\fw\panel.sbin", Program.Config.SbinPath);
            Assert.Equal(-1, Program.Config.DeviceIOAttempts);
            Assert.Equal(DeviceConnectTyp.Rs232.ToText(), Program.Config.ConnectTypStr);
            Assert.Equal(dir, Program.GetInitialFolderOrDefault(FolderTypes.FolderSaveKeys));
            Assert.Equal(640, Program.Config.PrefNews.Width);
        }

        [Fact]
        public void InitWithDamagedConfigStartsFromDefaults()
        {
            string dir = TestDirs.Make();
            // The XML is cut off mid-tag, so it cannot be parsed.
            File.WriteAllText(Path.Combine(dir, Program.CONFIG_FILE_NAME), "<ProgramConfig><SbinPath>x</Sbin");
            Program.DirName = dir;

            Program.Init();

            // The defaults give an empty SbinPath and one folder path per FolderTypes value.
            Assert.Equal("", Program.Config.SbinPath);
            Assert.Equal(Enum.GetValues(typeof(FolderTypes)).Length, Program.Config.FolderPaths.Length);
            // The log file is created even though the config could not be read.
            Assert.True(File.Exists(Path.Combine(dir, Program.LOG_FILE_NAME)));
        }

        [Fact]
        public void XmlerReturnsNullForDamagedOrMissingFile()
        {
            string dir = TestDirs.Make();
            string file = Path.Combine(dir, "damaged.xml");
            // The XML is well formed, but "abc" is not an integer, so deserializing fails.
            File.WriteAllText(file, "<ProgramConfig><DeviceIOAttempts>abc</DeviceIOAttempts></ProgramConfig>");

            Assert.Null(Xmler.LoadSerialize(file, typeof(ProgramConfig)));
            Assert.Null(Xmler.LoadSerialize(Path.Combine(dir, "missing.xml"), typeof(ProgramConfig)));
        }
    }

    public class ByteListTests
    {
        [Fact]
        public void LayoutFollowsByteOrder()
        {
            ByteList list = new ByteList();
            list.AddByte8(0x01);
            list.AddByte16(0x0203, Endianess.Little);
            list.AddByte16(0x0405, Endianess.Big);
            list.AddByte32(0x06070809, Endianess.Little);
            list.AddByte32(0x0A0B0C0D, Endianess.Big);
            list.AddFloat(1.5f);
            list.AddBufferLimited(new byte[] { 0xEE, 0xEF, 0xF0 }, 2);
            list.AddBufferLimited(new byte[] { 0xAA }, 3);

            // 1.5f is 0x3FC00000, written low byte first as 00 00 C0 3F; a 3-byte buffer limited
            // to 2 keeps EE EF, and 1 byte limited to 3 is padded to AA 00 00.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x02, 0x04, 0x05, 0x09, 0x08, 0x07, 0x06, 0x0A, 0x0B, 0x0C, 0x0D,
                0x00, 0x00, 0xC0, 0x3F, 0xEE, 0xEF, 0xAA, 0x00, 0x00 }, list.Buffer);

            ByteList read = new ByteList(list.Buffer);
            Assert.Equal(0x01, read.GetByte8());
            Assert.Equal(0x0203, read.GetByte16(Endianess.Little));
            Assert.Equal(0x0405, read.GetByte16(Endianess.Big));
            Assert.Equal(0x06070809u, read.GetByte32(Endianess.Little));
            Assert.Equal(0x0A0B0C0Du, read.GetByte32(Endianess.Big));
            Assert.Equal(1.5f, read.GetFloat());
            Assert.Equal(new byte[] { 0xEE, 0xEF }, read.GetBuffer(2));
            Assert.Equal(new byte[] { 0xAA, 0x00, 0x00 }, read.GetBuffer(3));
            // Reading past the end throws instead of returning a default.
            Assert.Throws<IndexOutOfRangeException>(() => read.GetByte8());
        }
    }

    public class UtilityTests
    {
        [Fact]
        public void SortOrdersByKeyInBothDirections()
        {
            SortableObservableCollection<string> items = new SortableObservableCollection<string> { "ccc", "a", "bb" };

            items.Sort(x => x.Length, ListSortDirection.Ascending);
            Assert.Equal(new[] { "a", "bb", "ccc" }, items.ToArray());

            // The second sort goes by the string itself, descending, after a first sort by length.
            items.Sort(x => x, ListSortDirection.Descending);
            Assert.Equal(new[] { "ccc", "bb", "a" }, items.ToArray());
        }

        [Fact]
        public void EnumTextComesFromItsDescription()
        {
            Assert.Equal("COM порт (RS-232)", DeviceConnectTyp.Rs232.ToText());
            Assert.Equal("USB", Attributes.ToText(DeviceConnectTyp.Usb));
            // An enum value without a description gives its own name.
            Assert.Equal("Monday", DayOfWeek.Monday.ToText());
        }

        [Fact]
        public void NumberParsingGivesZeroForBadText()
        {
            Assert.Equal(255, "FF".ToIntEx(16));
            // Text with any invalid character gives 0, as does null.
            Assert.Equal(0, "12a".ToIntEx(10));
            Assert.Equal(0, ((string)null).ToIntEx());
            // A comma is accepted as the decimal separator.
            Assert.Equal(2.5f, "2,5".ToFloatEx());
        }
    }

    internal static class TestDirs
    {
        public static string Make()
        {
            // A GUID name gives each call its own empty folder.
            string dir = Path.Combine(Path.GetTempPath(), "dc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
