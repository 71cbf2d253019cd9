/*
 * Checks a second set of configuration blocks the same way: fields are set, a fresh block takes
 * back the bytes from Read through Reread, and the values are compared. Alongside the round trips
 * it tests how telemetry channels are found or added by a pair of numbers and the factory values
 * of several blocks. It also tests how the device firmware version changes the channel layout and
 * which blocks count as supported, and that a short buffer or the bytes of another table are
 * refused without changing the block. The last test passes blocks through XmlSerializer with
 * XmlRoundTrip.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    public class BlocksSet2Tests
    {
        /// <summary>
        /// Bytes a block sends to the panel, taken back by a fresh block as if read from the panel.
        /// </summary>
        private static T Reread<T>(T block) where T : DeviceBlockBase, new()
        {
            // Assert.True fails the test here when the fresh block refuses the bytes, so a later
            // value check does not fail for that hidden reason.
            T fresh = new T();
            Assert.True(fresh.Write(block.Read()));
            return fresh;
        }

        [Fact]
        public void ValuesSurviveReadThenWrite()
        {
            DeviceBlockSibTelem2Channels channels = new DeviceBlockSibTelem2Channels();
            channels.Factory();
            // The first pair gets channel 0 and the second gets channel 1; asking again for the
            // first pair gives 0 again, so a pair already present keeps its channel and takes no
            // new one.
            Assert.Equal(0, channels.TelemetryChannelIndexSet(101, 3));
            Assert.Equal(1, channels.TelemetryChannelIndexSet(0x6A, 5));
            Assert.Equal(0, channels.TelemetryChannelIndexSet(101, 3));
            channels.TelemChannels[1].IndexTransformTable = (byte)Calib2Type.Table4;
            channels.TelemChannels[1].Avg = (byte)AveLevelType.High;
            channels = Reread(channels);
            Assert.Equal(1, channels.TelemetryChannelIndexGet(0x6A, 5));
            // A pair not present gives -1; (0x6A, 4) differs from the stored (0x6A, 5) only in its
            // second number.
            Assert.Equal(-1, channels.TelemetryChannelIndexGet(0x6A, 4));
            Assert.Equal((byte)Calib2Type.Table4, channels.TelemChannels[1].IndexTransformTable);
            Assert.Equal((byte)AveLevelType.High, channels.TelemChannels[1].Avg);
            // With channels 0 and 1 used, i from 2 to 14 fills 13 more, 15 in all, which matches
            // the 15 × 4 bytes checked further down, and the sixteenth pair then gets -1 because
            // no channel is left.
            for (int i = 2; i < 15; i++)
                Assert.True(channels.TelemetryChannelIndexSet(30, i) >= 0);
            Assert.Equal(-1, channels.TelemetryChannelIndexSet(30, 99));

            DeviceBlockSibTelem2 telem2 = new DeviceBlockSibTelem2();
            telem2.Filter[14].DeltaEna = true;
            telem2.Filter[14].DeltaValue = 0.5f;
            telem2.Filter[14].LevelMin = -3.25f;
            byte[] telem2Bytes = telem2.Read();
            // The test expects the block's bytes to split evenly into GetPartialParts parts.
            Assert.Equal(0, telem2Bytes.Length % telem2.GetPartialParts());
            telem2 = Reread(telem2);
            Assert.True(telem2.Filter[14].DeltaEna);
            Assert.Equal(0.5f, telem2.Filter[14].DeltaValue);
            Assert.Equal(-3.25f, telem2.Filter[14].LevelMin);
            // Filter 13 was never set, so its flag must stay false; this catches a value put into
            // the wrong element.
            Assert.False(telem2.Filter[13].DeltaEna);

            DeviceBlockSibTrack2 track = new DeviceBlockSibTrack2();
            track.Mode = SibTrackMode.Fixed;
            track.FixedTime = 300;
            track.TimeStart = 20;
            track.PDOPStart = 2.5f;
            track.Tow = 1;
            track = Reread(track);
            Assert.Equal(SibTrackMode.Fixed, track.Mode);
            Assert.Equal(300, track.FixedTime);
            Assert.Equal(20, track.TimeStart);
            Assert.Equal(2.5f, track.PDOPStart);
            Assert.Equal(1, track.Tow);

            DeviceBlockSibLls lls = new DeviceBlockSibLls();
            // 115200 is above 65535, so the rate only comes back if it travels in more than 16
            // bits; 255 for the address is the top of a byte.
            lls.LlsIfaces[1].BaudRate = 115200;
            lls.LlsSensors[3].LlsEnable = 1;
            lls.LlsSensors[3].LlsAddr = 255;
            lls.LlsSensors[3].LlsInterface = 1;
            lls = Reread(lls);
            Assert.Equal(115200u, lls.LlsIfaces[1].BaudRate);
            Assert.Equal(0u, lls.LlsIfaces[0].BaudRate);
            Assert.Equal(new byte[] { 1, 255, 1 }, new[] { lls.LlsSensors[3].LlsEnable, lls.LlsSensors[3].LlsAddr, lls.LlsSensors[3].LlsInterface });

            DeviceBlockVoice voice = new DeviceBlockVoice();
            voice.Points[1].Phones[0] = "+79001234567";
            voice.Autoanswer_2_1 = 1;
            voice = Reread(voice);
            Assert.Equal("+79001234567", voice.Points[1].Phones[0]);
            // A phone that was never set is expected back as an empty string.
            Assert.Equal("", voice.Points[0].Phones[1]);
            Assert.Equal(1, voice.Autoanswer_2_1);

            DeviceBlockBluetooth bluetooth = new DeviceBlockBluetooth();
            bluetooth.BlueState = 1;
            // The name is not ASCII, so its text must be encoded and decoded the same way in both
            // directions.
            bluetooth.BlueName = "Датчик";
            bluetooth.BlueAdr.ToMac("00:1A:7D:DA:71:13");
            bluetooth.BluePin = "1234";
            bluetooth = Reread(bluetooth);
            Assert.Equal(1, bluetooth.BlueState);
            Assert.Equal("Датчик", bluetooth.BlueName);
            // The address text must come back exactly as given, in upper case and with colons.
            Assert.Equal("00:1A:7D:DA:71:13", bluetooth.BlueAdr.ToString());
            Assert.Equal("1234", bluetooth.BluePin);

            DeviceBlockSibCalib2_3 calib2 = new DeviceBlockSibCalib2_3();
            calib2.TransTable.TotalPoints = 64;
            // Index 63 is the 64th point, the last one TotalPoints counts.
            calib2.TransTable.Points[63].PointIn = 4.5f;
            calib2.TransTable.Points[63].PointReal = 120f;
            calib2 = Reread(calib2);
            Assert.Equal(64, calib2.TransTable.TotalPoints);
            Assert.Equal(4.5f, calib2.TransTable.Points[63].PointIn);
            Assert.Equal(120f, calib2.TransTable.Points[63].PointReal);

            DeviceBlockSibCalib_4_2 calib = new DeviceBlockSibCalib_4_2();
            calib.CommonBlock.PointsCount = 40;
            calib.CommonBlock.Pair[16].PointReal = 7f;
            calib = Reread(calib);
            Assert.Equal(40, calib.CommonBlock.PointsCount);
            Assert.Equal(7f, calib.CommonBlock.Pair[16].PointReal);
        }

        [Fact]
        public void FactoryDefaults()
        {
            DeviceBlockSibCalib_3_0 table3 = new DeviceBlockSibCalib_3_0();
            table3.Factory();
            Assert.False(table3.CommonBlock.TableEna);
            // After Factory the table counts 15 points; point 14, the last of them, maps 14 to 14,
            // and point 15, beyond the count, stays 0.
            Assert.Equal(15, table3.CommonBlock.PointsCount);
            Assert.Equal(14f, table3.CommonBlock.Pair[14].PointIn);
            Assert.Equal(14f, table3.CommonBlock.Pair[14].PointReal);
            Assert.Equal(0f, table3.CommonBlock.Pair[15].PointIn);

            DeviceBlockSibTrack track = new DeviceBlockSibTrack();
            track.Factory();
            Assert.Equal(SibTrackMode.Speed, track.Mode);
            Assert.Equal(10, track.FactorA);
            Assert.Equal(100, track.FactorB);
            Assert.False(track.IsAdaptiveMode);

            DeviceBlockCan can = new DeviceBlockCan();
            can.Factory();
            Assert.Equal(new byte[] { 0, 0xF4, 0x01, 0, 0 }, can.Read());
            // The factory baud rate read as MirevelCanSpeed must give this speed text.
            Assert.Equal("500 Кбит/с", ((MirevelCanSpeed)can.CanBaudrate).ToText());
        }

        [Fact]
        public void FirmwareVersionChangesLayoutAndSupport()
        {
            DeviceBlockSibTelem2Channels channels = new DeviceBlockSibTelem2Channels();
            channels.TelemetryChannelIndexSet(102, 1);
            channels.TelemChannels[0].Avg = (byte)AveLevelType.Middle;
            // One channel is set, yet Read gives all 15 channels of 4 bytes each.
            Assert.Equal(15 * 4, channels.Read().Length);

            // Below 1.7.0 a channel has no averaging byte.
            channels.SetVerDevice(1, 6, 99, 0, 0);
            Assert.False(channels.IsAvgSupported);
            byte[] old = channels.Read();
            // Below 1.7.0 a channel takes 3 bytes, 45 in all; the first channel starts with the
            // two numbers given to TelemetryChannelIndexSet, and the second, unset channel is
            // zeros.
            Assert.Equal(15 * 3, old.Length);
            Assert.Equal(new byte[] { 102, 1, 0, 0, 0, 0 }, old.Take(6).ToArray());
            // The 3-byte layout is accepted at this version, but the averaging value set before is
            // lost and comes back as Zero.
            Assert.True(channels.Write(old));
            Assert.Equal(0, channels.TelemetryChannelIndexGet(102, 1));
            Assert.Equal((byte)AveLevelType.Zero, channels.TelemChannels[0].Avg);

            channels.SetVerDevice(1, 7, 0, 0, 0);
            Assert.True(channels.IsAvgSupported);
            // At 1.7.0 the block expects 60 bytes, so the 45 bytes of the old layout are refused.
            Assert.False(channels.Write(old));

            DeviceBlockSibCalib_3_0 block0 = new DeviceBlockSibCalib_3_0();
            DeviceBlockSibCalib_3_1 block1 = new DeviceBlockSibCalib_3_1();
            DeviceBlockCanlog canlog = new DeviceBlockCanlog();
            foreach (DeviceBlockBase b in new DeviceBlockBase[] { block0, block1, canlog })
                b.SetVerDevice(1, 6, 0, 0, 0);
            Assert.True(block0.IsSupportedByFirmware);
            Assert.False(block1.IsSupportedByFirmware);
            Assert.False(canlog.IsSupportedByFirmware);
            block0.SetVerDevice(1, 5, 96, 0, 0);
            canlog.SetVerDevice(1, 7, 30, 0, 0);
            // block0 is supported at 1.6.0 but not at 1.5.96; canlog is not at 1.6.0 but is at
            // 1.7.30.
            Assert.False(block0.IsSupportedByFirmware);
            Assert.True(canlog.IsSupportedByFirmware);
        }

        [Fact]
        public void ShortOrForeignBufferIsRefused()
        {
            DeviceBlockBase[] blocks =
            {
                new DeviceBlockSibTelem(), new DeviceBlockSibTelem2(), new DeviceBlockSibTelem2Channels(),
                new DeviceBlockSibTelemEvents(), new DeviceBlockSibLls(), new DeviceBlockSibTrack(),
                new DeviceBlockSibTrack2(), new DeviceBlockSibCalib_2_3(), new DeviceBlockSibCalib2_0(),
                new DeviceBlockVoice(), new DeviceBlockData(), new DeviceBlockCan(), new DeviceBlockCanlog(),
                new DeviceBlockBluetooth()
            };
            foreach (DeviceBlockBase block in blocks)
            {
                block.Factory();
                byte[] bytes = block.Read();
                // Each block refuses its own factory bytes with the last one removed, and the type
                // name as the message shows which block failed.
                Assert.False(block.Write(bytes.Take(bytes.Length - 1).ToArray()), block.GetType().Name);
            }

            DeviceBlockSibTelemEvents events = new DeviceBlockSibTelemEvents();
            events.FilterEvents[0].Distance = 500;
            byte[] eventsBytes = events.Read();
            events.FilterEvents[0].Distance = 7;
            Assert.False(events.Write(eventsBytes.Take(eventsBytes.Length - 1).ToArray()));
            // The refused bytes held a distance of 500; the block keeps the 7 set after Read, so a
            // refused Write changes nothing.
            Assert.Equal(7, events.FilterEvents[0].Distance);

            // Bytes of table 1 are not taken by the block of table 2.
            DeviceBlockSibCalib2_0 table1 = new DeviceBlockSibCalib2_0();
            table1.TransTable.TotalPoints = 3;
            DeviceBlockSibCalib2_1 table2 = new DeviceBlockSibCalib2_1();
            Assert.False(table2.Write(table1.Read()));
            // After the refusal the table keeps its own TotalPoints of 0, not the 3 from table 1.
            Assert.Equal(0, table2.TransTable.TotalPoints);
        }

        [Fact]
        public void BlocksSurviveXmlSerializer()
        {
            DeviceBlockSibCalib2_5 calib2 = new DeviceBlockSibCalib2_5();
            calib2.TransTable.TotalPoints = 2;
            calib2.TransTable.Points[1].PointReal = 9.75f;
            DeviceBlockVoice voice = new DeviceBlockVoice();
            voice.Points[0].Phones[1] = "112";

            calib2 = XmlRoundTrip(calib2);
            voice = XmlRoundTrip(voice);

            Assert.Equal(2, calib2.TransTable.TotalPoints);
            // Only two points are counted, yet the array keeps all 64 entries after XML, so it is
            // not cut down to the count.
            Assert.Equal(64, calib2.TransTable.Points.Length);
            Assert.Equal(9.75f, calib2.TransTable.Points[1].PointReal);
            Assert.Equal("112", voice.Points[0].Phones[1]);
        }

        /// <summary>
        /// Serializes the value to a string and reads it back with the same serializer for T, so a
        /// property that XmlSerializer skips comes back at its default value.
        /// </summary>
        private static T XmlRoundTrip<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                using (StringReader reader = new StringReader(writer.ToString()))
                    return (T)serializer.Deserialize(reader);
            }
        }
    }
}
