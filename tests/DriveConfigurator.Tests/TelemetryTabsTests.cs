using System;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Telemetry, power and sensor tabs below their controls. A Mirag DT configuration (the one
    /// with these blocks) holds Outputs and cannot be made here, so a Sibir_100 model gets the
    /// DT's telemetry and LLS blocks. The FlagTelemetry and TelemItemSelected setters name a
    /// message box and cannot run here: the tests make the block calls those setters make and
    /// read the result back through the view models' getters.
    /// </summary>
    public class TelemetryTabsTests
    {
        private static MirevelDeviceModel NewModel(DeviceBlockSibTelem2Channels channels, DeviceBlockSibLls lls)
        {
            MirevelDeviceModel model = new MirevelDeviceModel(MirevelDeviceTyp.Sibir_100, 1);
            model.Config.BlockSibTelem2Channels = channels;
            model.Config.BlockSibTelem2 = new DeviceBlockSibTelem2();
            model.Config.BlockSibLls = lls;
            return model;
        }

        // Bytes the next write sends, taken back by a fresh block as if read from the panel
        private static T Reread<T>(T block) where T : DeviceBlockBase, new()
        {
            T fresh = new T();
            Assert.True(fresh.Write(block.Read()));
            return fresh;
        }

        [Fact]
        public void CanCanlogAndPowerSourcesTakeTelemetryChannelsNamedAlike()
        {
            MirevelDeviceModel model = NewModel(new DeviceBlockSibTelem2Channels(), new DeviceBlockSibLls());
            DeviceBlockSibTelem2Channels channels = model.Config.BlockSibTelem2Channels;
            // CAN and CAN-LOG parameter 6 is the speed in both: the groups keep them apart
            CanViewModel can = new CanViewModel((int)MirevelCanData.Speed);
            CanlogViewModel canlog = new CanlogViewModel((int)MirevelCanlogData.Speed);
            PowerSourcesViewModel power = new PowerSourcesViewModel(1);
            can.ApplyViewModel(model);
            canlog.ApplyViewModel(model);
            power.ApplyViewModel(model);
            Assert.False(can.FlagTelemetry);

            // What the FlagTelemetry setters do when checked
            int slotCan = channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)can.Index);
            int slotCanlog = channels.TelemetryChannelIndexSet((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)canlog.Index);
            int slotPower = channels.TelemetryChannelIndexSet((byte)TelemetryChannelSource.User1, (byte)TelemetryChannelIndex.Power5);
            Assert.Equal(new[] { 0, 1, 2 }, new[] { slotCan, slotCanlog, slotPower });
            Assert.True(can.FlagTelemetry && canlog.FlagTelemetry && power.FlagTelemetry);
            PowerSourcesViewModel main = new PowerSourcesViewModel(0);
            main.ApplyViewModel(model);
            Assert.False(main.FlagTelemetry);

            // The row, the filter header and the calibration prompt name a channel alike
            Assert.Equal("CAN: Скорость, км/ч", can.Name);
            Assert.Equal("CAN-LOG: Скорость, км/ч", canlog.Name);
            Assert.Equal("Резервное питание", power.Name);
            Assert.Equal("Основное питание", main.Name);
            MirevelTelemChannel ch = channels.TelemChannels[slotCanlog];
            Assert.Equal(canlog.Name, Telem2InputIndexer.GetNameByIndexes(ch.IndexGroup, ch.IndexChannel));
            Telem2InputIndexer indexer = new Telem2InputIndexer(ch.IndexGroup, ch.IndexChannel, slotCanlog);
            Assert.Equal(canlog.Name + " (канал 2)", indexer.GetName());
            Assert.Equal((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, indexer.GroupId);
            Assert.Equal(canlog.Index, indexer.ChannelId);

            // The panel's bytes of the table bring the same choice back
            MirevelDeviceModel reread = NewModel(Reread(channels), new DeviceBlockSibLls());
            can.ApplyViewModel(reread);
            Assert.True(can.FlagTelemetry);
            Assert.Equal(slotCan, reread.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)can.Index));

            // A full table takes no more: the setter then shows its error and the flag stays off
            for (int i = 3; i < DeviceBlockSibTelem2Channels.CHANNELS_COUNT; i++)
                Assert.Equal(i, channels.TelemetryChannelIndexSet(30, i));
            byte[] full = channels.Read();
            CanlogViewModel other = new CanlogViewModel((int)MirevelCanlogData.Mileage);
            other.ApplyViewModel(model);
            Assert.True(channels.TelemetryChannelIndexSet((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)other.Index) < 0);
            Assert.False(other.FlagTelemetry);
            Assert.Equal(full, channels.Read());
        }

        [Fact]
        public void LlsSensorAndInterfaceEditsReachTheLlsBlock()
        {
            DeviceBlockSibLls lls = new DeviceBlockSibLls();
            lls.LlsSensors[1].LlsEnable = 1;
            MirevelDeviceModel model = NewModel(new DeviceBlockSibTelem2Channels(), lls);
            LlsInterfaceViewModel iface = new LlsInterfaceViewModel();
            iface.ApplyViewModel(model);
            LlsSensorViewModel sensor = Assert.Single(iface.LlsSensorsViewModelColl);
            Assert.Equal(1, sensor.Index);

            sensor.LlsAddr = "17";
            Assert.True(lls.IsDirty);
            // What LlsControl does when RS-232 is chosen on a DT-02: the enabled sensor follows
            lls.LlsIfaces[0].BaudRate = 0;
            lls.LlsIfaces[1].BaudRate = 19200;
            lls.LlsSensors[1].LlsInterface = 1;
            // What TelemItemSelected = "Температура" does: channel 2 * n + 1 of group 0x6A
            int slot = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet(0x6A, (byte)(sensor.Index * 2 + 1));
            Assert.Equal(TelemLlsType.Temperature.ToText(), sensor.TelemItemSelected);
            MirevelTelemChannel ch = model.Config.BlockSibTelem2Channels.TelemChannels[slot];
            Assert.Equal("ДУТ 2: Температура", Telem2InputIndexer.GetNameByIndexes(ch.IndexGroup, ch.IndexChannel));

            MirevelDeviceModel reread = NewModel(Reread(model.Config.BlockSibTelem2Channels), Reread(lls));
            iface.ApplyViewModel(reread);
            sensor = Assert.Single(iface.LlsSensorsViewModelColl);
            Assert.Equal("17", sensor.LlsAddr);
            Assert.Equal(TelemLlsType.Temperature.ToText(), sensor.TelemItemSelected);
            Assert.Equal(19200u, reread.Config.BlockSibLls.LlsIfaces[1].BaudRate);
            Assert.Equal(0u, reread.Config.BlockSibLls.LlsIfaces[0].BaudRate);
            Assert.Equal(1, reread.Config.BlockSibLls.LlsSensors[1].LlsInterface);
        }

        [Fact]
        public void FilterEditReachesTheFilterOfTheSourcesChannel()
        {
            MirevelDeviceModel model = NewModel(new DeviceBlockSibTelem2Channels(), new DeviceBlockSibLls());
            DeviceBlockSibTelem2Channels channels = model.Config.BlockSibTelem2Channels;
            DeviceBlockSibTelem2 telem2 = model.Config.BlockSibTelem2;
            channels.TelemetryChannelIndexSet(102, 0);
            // The index the sensors tab hands to TelemFilterControl.TelemChannel for a CAN row
            int slot = channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)MirevelCanData.FuelLevel);
            Assert.Equal(1, slot);

            // What TelemFilterControl's setters do with the texts its getters show
            telem2.Filter[slot].TimeEna = true;
            telem2.Filter[slot].TimeMax = "60".ToFloatEx();
            telem2.Filter[slot].DeltaEna = true;
            telem2.Filter[slot].DeltaValue = (0.5f).ToString("F6").Replace(".", ",").ToFloatEx();
            telem2.IsDirty = true;
            channels.TelemChannels[slot].Avg = (byte)AveLevelType.Middle;

            DeviceBlockSibTelem2 back = Reread(telem2);
            Assert.True(back.Filter[slot].TimeEna && back.Filter[slot].DeltaEna);
            Assert.Equal(60f, back.Filter[slot].TimeMax);
            Assert.Equal(0.5f, back.Filter[slot].DeltaValue);
            Assert.False(back.Filter[0].TimeEna);
            Assert.Equal((byte)AveLevelType.Middle, Reread(channels).TelemChannels[slot].Avg);

            // Unchecking the row (CanViewModel.FlagTelemetry = false) frees the channel and its filter
            channels.TelemChannels[slot].Factory();
            telem2.Filter[slot].Factory();
            Assert.Equal(-1, channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)MirevelCanData.FuelLevel));
            Assert.False(Reread(telem2).Filter[slot].TimeEna);
            Assert.Equal(slot, channels.TelemetryChannelIndexSet(30, 2));
        }
    }
}
