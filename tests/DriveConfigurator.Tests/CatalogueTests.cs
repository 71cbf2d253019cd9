/*
 * Checks three areas with fresh objects in each test: turning key and keyboard-code texts into
 * 8-byte buffers and back, with the device type deciding which formats pass; a terminal
 * configuration surviving an XML save and load, with its block list rebuilt; and the version block
 * parsing a buffer and comparing firmware numbers. Only the XML test touches the disk, through a
 * folder from TestDirs, so the tests share no state and can run in any order.
 */
using System;
using System.IO;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Three text formats are checked in turn: eight-byte ROM texts guarded by a CRC byte,
        /// numeric keyboard codes converted in mode 1, and four-digit touch codes that only AXR-01
        /// accepts.
        /// </summary>
        [Fact]
        public void DallasKeyTextRoundTripsAndBadCrcIsRefused()
        {
            // ROM from the Dallas CRC application note: family 02, serial 00000001B81C, CRC A2.
            string text = "a2 00 00 00 01 b8 1c 02";
            // CheckKey takes the text by ref and normalises it before checking, dropping the
            // spaces and upper-casing the letters, as the next assert shows.
            Assert.True(DallasRomId.CheckKey(ref text, MirevelDeviceTyp.Mirag_DT_01));
            Assert.Equal("A200000001B81C02", text);
            byte[] key = DallasRomId.TextToKey(text, 0);
            // TextToKey reverses the byte order, so the first pair of the text, A2, lands in the
            // last buffer byte and the last pair, 02, lands first.
            Assert.Equal(new byte[] { 0x02, 0x1C, 0xB8, 0x01, 0x00, 0x00, 0x00, 0xA2 }, key);
            Assert.Equal(text, DallasRomId.KeyToStr(key, 0, 0));

            string badCrc = "A300000001B81C02";
            // Only the first pair differs from the valid ROM, so the refusal comes from the CRC
            // check.
            Assert.False(DallasRomId.CheckKey(ref badCrc, MirevelDeviceTyp.Mirag_DT_01));
            string notHex = "A200000001B81CZ2";
            Assert.False(DallasRomId.CheckKey(ref notHex, MirevelDeviceTyp.Mirag_DT_01));
            string empty = "";
            Assert.True(DallasRomId.CheckKey(ref empty, MirevelDeviceTyp.Mirag_DT_01));

            // Keyboard codes are kept as numbers, so a leading zero cannot be stored.
            string code = " 1234 ";
            Assert.True(DallasRomId.CheckPassword(ref code));
            Assert.Equal("1234", DallasRomId.KeyToStr(DallasRomId.TextToKey(code, 1), 0, 1));
            string zeroFirst = "0123";
            Assert.False(DallasRomId.CheckPassword(ref zeroFirst));
            Assert.Equal("", DallasRomId.KeyToStr(new byte[8], 0, 1));

            // The built-in touch keyboard of AXR-01 takes four digits 1..4 in a key cell.
            string touch = "4312";
            Assert.True(DallasRomId.CheckKey(ref touch, MirevelDeviceTyp.Mirag_AXR_01));
            Assert.True(DallasRomId.IsKeyTouchKeyboardCode(DallasRomId.TextToKey(touch, 1), MirevelDeviceTyp.Mirag_AXR_01));
            // The same four digits are refused for DT-01, so whether a touch code is accepted
            // depends on the device type passed in.
            Assert.False(DallasRomId.CheckKey(ref touch, MirevelDeviceTyp.Mirag_DT_01));
            Assert.False(DallasRomId.IsKeyTouchKeyboardString("4315", MirevelDeviceTyp.Mirag_AXR_01));
        }

        [Fact]
        public void DeviceConfigSurvivesXmlRoundTripAndBlocksAreRebuilt()
        {
            // Panel and DT configurations hold output blocks, whose factory reset names a WPF
            // type and cannot run here; the terminal's configuration is used instead.
            MirevelDeviceConfig config = new MirevelDeviceConfig(MirevelDeviceTyp.Sibir_100);
            Assert.Equal(DeviceBlockBaseTyp.Version, config.Blocks[0].Typ);
            Assert.Contains(config.BlockSibTrack, config.Blocks);
            Assert.Null(config.BlockKeys);
            // These bytes are what the loaded version block must later report as 1.7.3 with serial
            // 12345.
            config.BlockVersion.Write(new byte[] { 30, 0, 1, 7, 3, 0, 4, 5, 0x39, 0x30, 0, 0 });
            config.BlockKeysMars.Keys[3].Buffer = DallasRomId.TextToKey("A200000001B81C02", 0);
            config.BlockKeysMars.IsDirty = true;
            config.BlockSibCalib_0_0.CommonBlock.Pair[2].PointReal = 12.5f;

            string dir = TestDirs.Make();
            Assert.True(Xmler.SaveSerialize(Path.Combine(dir, "sibir.xml"), config));
            MirevelDeviceConfig loaded = (MirevelDeviceConfig)Xmler.LoadSerialize(Path.Combine(dir, "sibir.xml"), typeof(MirevelDeviceConfig));

            // False here means no block had to be recreated after loading; the call returns true
            // further down, once a missing block is filled with factory values.
            Assert.False(loaded.CheckBlocksAfterDeserialize());
            Assert.Equal(config.Blocks.Count, loaded.Blocks.Count);
            for (int i = 0; i < config.Blocks.Count; i++)
            {
                Assert.Equal(config.Blocks[i].Typ, loaded.Blocks[i].Typ);
                Assert.Equal(MirevelDeviceTyp.Sibir_100, loaded.Blocks[i].TypDevice);
            }
            // The named property and the matching entry in Blocks must be one object after
            // loading, so edits through either reach the same bytes.
            Assert.Same(loaded.BlockKeysMars, loaded.Blocks.Find(b => b.Typ == DeviceBlockBaseTyp.KeysMars));
            Assert.Equal("1.7.3", loaded.BlockVersion.ToString());
            Assert.Equal(12345u, loaded.BlockVersion.Serial);
            Assert.True(loaded.BlockKeysMars.IsDirty);
            Assert.Equal(config.BlockKeysMars.Read(), loaded.BlockKeysMars.Read());
            Assert.True(loaded.BlockSibCalib_0_0.CommonBlock.TableEna);
            Assert.Equal(12.5f, loaded.BlockSibCalib_0_0.CommonBlock.Pair[2].PointReal);

            // A block missing from the file is created with factory values.
            loaded.BlockKeysMars = null;
            // Setting a block property to null also removes its entry from Blocks.
            Assert.DoesNotContain(loaded.Blocks, b => b.Typ == DeviceBlockBaseTyp.KeysMars);
            Assert.True(loaded.CheckBlocksAfterDeserialize());
            Assert.Equal(new byte[8], loaded.BlockKeysMars.Keys[3].Buffer);
            Assert.Equal(config.Blocks.Count, loaded.Blocks.Count);

            // Assigning a block replaces it in Blocks at the same place.
            int index = loaded.Blocks.IndexOf(loaded.BlockVersion);
            DeviceBlockVersion version = new DeviceBlockVersion();
            loaded.BlockVersion = version;
            Assert.Same(version, loaded.Blocks[index]);
        }

        [Fact]
        public void VersionBlockComparesFirmwareAndRefusesShortBuffer()
        {
            DeviceBlockVersion version = new DeviceBlockVersion();
            Assert.False(version.IsVerKnown());
            // With nothing written the version is unknown, and IsVerBelow answers false even for
            // 9.9.9, so an unknown firmware is never treated as old.
            Assert.False(version.IsVerBelow(9, 9, 9));

            Assert.True(version.Write(new byte[] { 30, 0, 1, 6, 96, 0, 2, 3, 1, 0, 0, 0 }));
            Assert.Equal(MirevelDeviceTyp.Sibir_100, version.DeviceTyp);
            // Parts are compared in order: 1.6.96 is below 1.6.97 and 2.0.0, but not below itself
            // or 1.5.200.
            Assert.True(version.IsVerBelow(1, 6, 97));
            Assert.True(version.IsVerBelow(2, 0, 0));
            Assert.False(version.IsVerBelow(1, 6, 96));
            Assert.False(version.IsVerBelow(1, 5, 200));
            Assert.Equal(DeviceCmd.Unknown, version.CmdWrite);

            // The five-byte buffer is refused and the earlier version stays, as ToString still
            // gives 1.6.96.
            Assert.False(version.Write(new byte[] { 30, 0, 2, 0, 0 }));
            Assert.Equal("1.6.96", version.ToString());
        }
    }
}
