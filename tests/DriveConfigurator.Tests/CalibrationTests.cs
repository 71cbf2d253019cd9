using System;
using System.Linq;
using DeviceStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Calibration (both kinds) and tracker tabs below their controls: SibCalibControl,
    /// SibCalib2Control, TrackControl and the point view models (PointViewModel, PointViewModel2:
    /// their constructors store the host control) cannot be made here. The tests make the block
    /// calls that the view models and the controls' handlers make, and read the values back as
    /// the tab shows them, after the blocks' bytes and the panel stand-in.
    /// </summary>
    public class CalibrationTests
    {
        private const MirevelDeviceTyp TYP = MirevelDeviceTyp.Sibir_100;
        private const uint SERIAL = 5150;
        private const string PASS = "2468";

        private static MirevelDeviceModel NewDevice()
        {
            MirevelDeviceModel model = new MirevelDeviceModel(TYP, SERIAL);
            model.TreeStructure = new DeviceTreeStructure();
            return model;
        }

        // The four blocks SibCalibControl.Refresh picks for external input B
        private static CommonBlockCalib[] CommonBlocksB(MirevelDeviceConfig config)
        {
            return new[] { config.BlockSibCalib_2_0.CommonBlock, config.BlockSibCalib_2_1.CommonBlock, config.BlockSibCalib_2_2.CommonBlock, config.BlockSibCalib_2_3.CommonBlock };
        }

        private static DeviceBlockBase[] BlocksB(MirevelDeviceConfig config)
        {
            return new DeviceBlockBase[] { config.BlockSibCalib_2_0, config.BlockSibCalib_2_1, config.BlockSibCalib_2_2, config.BlockSibCalib_2_3 };
        }

        // What PointViewModel shows for point i (the view models cannot be made here: their
        // constructors store the host control)
        private static string[] Row(int i, CommonBlockCalib[] cb)
        {
            MirevelCalibPair pair = cb[i / 17].Pair[i % 17];
            return new[] { pair.PointIn.ToString("F2").Replace(".", ","), pair.PointReal.ToString("F6").Replace(".", ",") };
        }

        // What PointViewModel2 shows for point i
        private static string[] Row2(int i, TransformTable table)
        {
            return new[] { table.Points[i].PointIn.ToString("F2").Replace(".", ","), table.Points[i].PointReal.ToString("F6").Replace(".", ",") };
        }

        [Fact]
        public void PointsOfFirstKindReachTheirBlockBytesAndThePanelReadingFillsTheSelectedPoint()
        {
            MirevelDeviceModel model = NewDevice();
            model.TreeStructure.SibAnalogInTypSaved = SibAnalogInTyp.ExternalB;
            CommonBlockCalib[] cb = CommonBlocksB(model.Config);
            DeviceBlockBase[] dbb = BlocksB(model.Config);
            foreach (CommonBlockCalib block in cb)
                block.PointsCount = 22;

            // What PointViewModel's setters do for point 20 (the second block, slot 3)
            cb[1].Pair[3].PointIn = "1,5".ToFloatEx();
            cb[1].Pair[3].PointReal = "42.125".ToFloatEx();
            dbb[1].IsDirty = true;
            Assert.Equal(new[] { "1,50", "42,125000" }, Row(20, cb));
            // Slot 3 of the first block keeps its factory ramp, that of the third block its zeros
            Assert.Equal(new[] { "3,00", "3,000000" }, Row(3, cb));
            Assert.Equal(new[] { "0,00", "0,000000" }, Row(37, cb));

            // The bytes sent to the panel carry the point into a fresh configuration
            byte[] bytes = model.Config.BlockSibCalib_2_1.Read();
            Assert.Equal(CommonBlockCalib.TOTAL_SIZE_142, bytes.Length);
            MirevelDeviceModel reread = NewDevice();
            Assert.True(reread.Config.BlockSibCalib_2_1.Write(bytes));
            Assert.Equal(22, reread.Config.BlockSibCalib_2_1.CommonBlock.PointsCount);
            Assert.Equal(new[] { "1,50", "42,125000" }, Row(20, CommonBlocksB(reread.Config)));

            // "Считать": WindowWriteReadBase asks the panel for input 5 + input type, then the
            // control stores both values into the selected point's block
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                panel.SetAnalogIn(5 + (int)SibAnalogInTyp.ExternalB, 2.75f, 55.5f);
                panel.SetAnalogIn(5 + (int)SibAnalogInTyp.ExternalA, 9f, 9f);
                MirevelDeviceConnect device = new MirevelDeviceConnect("127.0.0.1", panel.StartTcp(0).ToString(), PASS, TYP, SERIAL);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                float value = 0, valueReal = 0;
                Assert.True(device.GetSibAnalogIn(5 + (int)model.TreeStructure.SibAnalogInTypSaved, ref value, ref valueReal), device.LastError.Message);
                device.Disconnect(false);

                int selected = 18;
                int blockIdx = selected / 17;
                int index = selected - (blockIdx * 17);
                cb[blockIdx].Pair[index].PointIn = value;
                cb[blockIdx].Pair[index].PointReal = valueReal;
                dbb[blockIdx].IsDirty = true;
            }
            Assert.Equal(new[] { "2,75", "55,500000" }, Row(18, cb));
            Assert.Equal(new[] { "1,50", "42,125000" }, Row(20, cb));
        }

        [Fact]
        public void TableOfSecondKindShowsItsPointsAfterTheBytesAndTheReadingLandsInTheSelectedPoint()
        {
            MirevelDeviceModel model = NewDevice();
            model.TreeStructure.SibCalib2TypSaved = Calib2Type.Table3;
            model.Config.BlockSibCalib2_2 = new DeviceBlockSibCalib2_2();
            model.Config.BlockSibTelem2Channels = new DeviceBlockSibTelem2Channels();
            model.Config.BlockSibTelem2Channels.Factory();
            TransformTable table = model.Config.BlockSibCalib2_2.TransTable;
            float[][] points = { new[] { 0.5f, 0f }, new[] { 1.25f, 10.5f }, new[] { 3f, 80f } };
            for (int i = 0; i < points.Length; i++)
            {
                table.Points[i].PointIn = points[i][0];
                table.Points[i].PointReal = points[i][1];
            }
            table.TotalPoints = (ushort)points.Length;

            // Bytes of table 3 read back into a fresh block: the rows show the same values
            DeviceBlockSibCalib2_2 reread = new DeviceBlockSibCalib2_2();
            Assert.True(reread.Write(model.Config.BlockSibCalib2_2.Read()));
            Assert.Equal(3, reread.TransTable.TotalPoints);
            Assert.Equal(new[] { "0,50", "1,25", "3,00" }, Enumerable.Range(0, 3).Select(i => Row2(i, reread.TransTable)[0]));
            Assert.Equal(new[] { "0,000000", "10,500000", "80,000000" }, Enumerable.Range(0, 3).Select(i => Row2(i, reread.TransTable)[1]));
            Assert.False(new DeviceBlockSibCalib2_3().Write(model.Config.BlockSibCalib2_2.Read()));

            // "Прочитать": the telemetry channel that uses table 3 names the group and input
            MirevelTelemChannel[] channels = model.Config.BlockSibTelem2Channels.TelemChannels;
            channels[2].IndexTransformTable = (byte)Calib2Type.Table4;
            channels[2].IndexGroup = 101;
            channels[2].IndexChannel = 1;
            channels[6].IndexTransformTable = (byte)Calib2Type.Table3;
            channels[6].IndexGroup = 101;
            channels[6].IndexChannel = 2;
            MirevelTelemChannel source = channels.Take(DeviceBlockSibTelem2Channels.CHANNELS_COUNT).Single(c => c.IndexTransformTable == (int)model.TreeStructure.SibCalib2TypSaved && (c.IndexGroup != 0 || c.IndexChannel != 0));
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                panel.SetAnalogIn2(101, 1, 7f);
                panel.SetAnalogIn2(101, 2, 12.5f);
                MirevelDeviceConnect device = new MirevelDeviceConnect("127.0.0.1", panel.StartTcp(0).ToString(), PASS, TYP, SERIAL);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                float value = 0;
                Assert.True(device.GetSibAnalogIn2(source.IndexGroup, source.IndexChannel, ref value), device.LastError.Message);
                device.Disconnect(false);

                // Only the input value of the selected point is replaced
                table.Points[1].PointIn = value;
                model.Config.BlockSibCalib2_2.IsDirty = true;
            }
            Assert.Equal(new[] { "12,50", "10,500000" }, Row2(1, table));
        }

        [Fact]
        public void TrackerSettingsChosenAsTabTextsReachTheBlockBytesAndReadBackAsTheSameTexts()
        {
            // TrackControl maps a chosen text back to its value by ToText, so the texts differ
            Assert.Equal(Enum.GetValues(typeof(SibFixedTime)).Length, Enum.GetValues(typeof(SibFixedTime)).Cast<SibFixedTime>().Select(t => t.ToText()).Distinct().Count());
            Assert.Equal(Enum.GetValues(typeof(SibTimeStop)).Length, Enum.GetValues(typeof(SibTimeStop)).Cast<SibTimeStop>().Select(t => t.ToText()).Distinct().Count());
            SibFixedTime fixedTime = Enum.GetValues(typeof(SibFixedTime)).Cast<SibFixedTime>().Last();
            SibTimeStop timeStop = Enum.GetValues(typeof(SibTimeStop)).Cast<SibTimeStop>().Last();

            // What the control's setters write (texts as its combo boxes list them)
            MirevelDeviceModel model = NewDevice();
            DeviceBlockSibTrack track = model.Config.BlockSibTrack;
            track.Factory();
            track.Angle = "25".ToByteEx();
            track.Mode = SibTrackMode.Fixed;
            track.FixedTime = (ushort)Enum.GetValues(typeof(SibFixedTime)).Cast<SibFixedTime>().First(t => t.ToText() == fixedTime.ToText());
            track.TimeStop = (ushort)Enum.GetValues(typeof(SibTimeStop)).Cast<SibTimeStop>().First(t => t.ToText() == timeStop.ToText());
            track.FactorA = 37;
            track.TimeStart = "15".ToUInt16Ex();
            track.SpeedStart = "12".ToByteEx();
            track.PDOPStart = "2,5".ToFloatEx();
            track.HDOPStart = "50,0".ToFloatEx();
            track.IsAdaptiveMode = true;

            DeviceBlockSibTrack reread = new DeviceBlockSibTrack();
            Assert.True(reread.Write(track.Read()));
            // What the control's getters show
            Assert.Equal("25", reread.Angle.ToString());
            Assert.Equal(SibTrackMode.Fixed, reread.Mode);
            Assert.Equal(fixedTime.ToText(), ((SibFixedTime)reread.FixedTime).ToText());
            Assert.Equal(timeStop.ToText(), ((SibTimeStop)reread.TimeStop).ToText());
            Assert.Equal("15", reread.TimeStart.ToString());
            Assert.Equal("12", reread.SpeedStart.ToString());
            Assert.Equal("2,5", reread.PDOPStart.ToString("F1").Replace(".", ","));
            Assert.Equal("50,0", reread.HDOPStart.ToString("F1").Replace(".", ","));
            Assert.True(reread.IsAdaptiveMode);
            // The factors of the curve the tab draws: TIME = A + B / (SPEED + 2)
            Assert.Equal(new[] { 37, 100 }, new int[] { reread.FactorA, reread.FactorB });

            // The modem sleep and wake-up of the second kind
            DeviceBlockSibTrack2 track2 = new DeviceBlockSibTrack2();
            track2.Factory();
            track2.TimeSleep = "30".ToByteEx();
            track2.TimeWakeup = "5".ToByteEx();
            DeviceBlockSibTrack2 reread2 = new DeviceBlockSibTrack2();
            Assert.True(reread2.Write(track2.Read()));
            Assert.Equal("30", reread2.TimeSleep.ToString());
            Assert.Equal("5", reread2.TimeWakeup.ToString());
        }
    }
}
