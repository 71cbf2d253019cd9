/*
 * Drives a PanelStandIn over TCP with the MirevelDeviceConnect calls the windows and background
 * poll make: monitor diagnostics are read into a model and shown through view models, guard, relay
 * and time commands appear in the next read, a service log profile is written and read back,
 * ticked writes and reads run with one block failing, and TM keys, Bluetooth devices and
 * temperature sensors found on the panel are stored in their blocks. Connect opens a session on a
 * fresh port, and Diag reads one diagnostics block in place and returns that same object. Each
 * panel lives in a using block and is disposed when its test ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Monitor, service logs, command list and device searches below their windows, against the
    /// panel stand-in: the same MirevelDeviceConnect calls the windows and the background poll
    /// make, and the same stores into the blocks. Models are of Sibir_100 (a configuration with
    /// an Outputs block cannot be made here); its diagnostics have the blocks the monitor shows.
    /// </summary>
    [Collection("Program")]
    public class DiagnosticsTests
    {
        /// <summary>
        /// Panels are made with this password and Connect passes it, so the two must match.
        /// </summary>
        private const string PASS = "2468";

        // What WindowWriteReadBase reads for each refresh of the monitor (MirevelBkgndIo, Mirag DT-02)
        private static readonly Dictionary<DeviceBaseOperation, Func<MirevelDeviceDiag, MirevelDiagBlockBase>> MONITOR_REFRESH =
            new Dictionary<DeviceBaseOperation, Func<MirevelDeviceDiag, MirevelDiagBlockBase>>
            {
                { DeviceBaseOperation.RefreshNets, d => d.BlockModem1 },
                { DeviceBaseOperation.RefreshBalance, d => d.BlockBalance },
                { DeviceBaseOperation.RefreshStiSrv, d => d.BlockStiSrv },
                { DeviceBaseOperation.RefreshNavi, d => d.BlockNavigate },
                { DeviceBaseOperation.RefreshRcd, d => d.BlockRcd },
                { DeviceBaseOperation.RefreshPower, d => d.BlockPower },
                { DeviceBaseOperation.RefreshExDs18, d => d.BlockExDs18 },
                { DeviceBaseOperation.RefreshIns, d => d.BlockIns },
                { DeviceBaseOperation.RefreshOuts, d => d.BlockOutputs },
                { DeviceBaseOperation.RefreshLls, d => d.BlockLls },
                { DeviceBaseOperation.RefreshBluetooth, d => d.BlockDiagBluetooth },
                { DeviceBaseOperation.RefreshCan, d => d.BlockDiagCan },
                { DeviceBaseOperation.RefreshCanlog, d => d.BlockDiagCanlog },
                { DeviceBaseOperation.RefreshTamper, d => d.BlockTamper },
            };

        /// <summary>
        /// StartTcp(0) gives the listening port; the panel's own type and serial go to both the
        /// constructor and Connect, and a failed connect stops the test with the last error.
        /// </summary>
        private static MirevelDeviceConnect Connect(PanelStandIn panel)
        {
            MirevelDeviceConnect device = new MirevelDeviceConnect("127.0.0.1", panel.StartTcp(0).ToString(), PASS, panel.Typ, panel.Serial);
            Assert.True(device.Connect(panel.Typ, panel.Serial, null), device.LastError.Message);
            return device;
        }

        /// <summary>
        /// ReadDiag takes the block by ref as MirevelDiagBlockBase, so a local of that type is
        /// needed; the block is filled in place, and returning it typed lets callers read its
        /// fields in one expression.
        /// </summary>
        private static T Diag<T>(MirevelDeviceConnect device, int addr, T block) where T : MirevelDiagBlockBase
        {
            MirevelDiagBlockBase read = block;
            Assert.True(device.ReadDiag(addr, ref read, -1), device.LastError.Message);
            return block;
        }

        [Fact]
        public void MonitorRefreshFillsTheBlocksTheMonitorShows()
        {
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Mirag_DT_02, 501, PASS))
            {
                // What the panel reports and does not keep as state of its own
                MirevelDeviceDiag onPanel = new MirevelDeviceDiag(MirevelDeviceTyp.Mirag_DT_02);
                // Values are set on a few blocks so that each read can be told apart from an empty
                // one.
                onPanel.BlockModem1.State = DiagModemState.Ready;
                onPanel.BlockModem1.Csq = 23;
                onPanel.BlockModem1.Imei = "356938035643809";
                onPanel.BlockNavigate.SatCount = 9;
                onPanel.BlockOutputs.Outputs[1].Tactic = (OutputTactic)1;
                onPanel.BlockDiagCan.Can[4].ItemValid = 1;
                onPanel.BlockDiagCan.Can[4].ItemValue = 1234.5f;
                onPanel.BlockDiagCanlog.CanlogState = 2;
                // Each getter picks the same block from the panel-side diagnostics here and from
                // the model's Diag below, so both sides use one block per refresh; each block's
                // bytes are stored at address 0 under its type byte.
                foreach (var refresh in MONITOR_REFRESH.Values)
                    panel.SetDiag(0, (byte)refresh(onPanel).Typ, refresh(onPanel).Read());
                // The panel clock is set to a fixed value, which the navigate block's date must
                // later show exactly.
                panel.Now = new DateTime(2030, 5, 6, 7, 8, 9);
                MirevelDeviceConnect device = Connect(panel);
                // Relay 1 is switched on before the reads; it shows as state 1 at index 1 of
                // Outputs, while the tactic seeded for that output is kept.
                Assert.True(device.SetRele(1, true), device.LastError.Message);

                // The model, of another type than the panel, serves only as the owner of the
                // blocks read; its address is used for every read.
                MirevelDeviceModel model = new MirevelDeviceModel(MirevelDeviceTyp.Sibir_100, 501);
                // Each read must mark its block read; the refresh name becomes the failure
                // message.
                foreach (var refresh in MONITOR_REFRESH)
                    Assert.True(Diag(device, model.Addr, refresh.Value(model.Diag)).IsReadAtLeastOnce, refresh.Key.ToString());
                device.Disconnect(false);

                // The rows and values the monitor and the extra tab show
                MirevelDeviceDiag diag = model.Diag;
                // The view models take their text from the blocks just read: the Ready modem state
                // gives the status text checked, CSQ 23 gives "23", and model.Imei1 gives the same
                // IMEI.
                StiNetsViewModel net = new StiNetsViewModel(0, 0);
                net.ApplyViewModel(model);
                Assert.Equal("Активна", net.State);
                Assert.Equal("23", net.SignalPower);
                Assert.Equal("356938035643809", net.Imei);
                Assert.Equal("356938035643809", model.Imei1);
                CanDiagViewModel can = new CanDiagViewModel(4);
                can.ApplyViewModel(model);
                // The expected text is built with string.Format too, so the decimal separator
                // follows the current culture; CAN item 5 was never marked valid and shows dashes.
                Assert.Equal(string.Format("{0:0.0}", 1234.5f), can.CanValue);
                CanDiagViewModel canInvalid = new CanDiagViewModel(5);
                canInvalid.ApplyViewModel(model);
                Assert.Equal("---", canInvalid.CanValue);
                CanlogDiagViewModel canlog = new CanlogDiagViewModel(0);
                canlog.ApplyViewModel(model);
                Assert.Equal("Вкл.", canlog.CanlogValue);
                Assert.Equal(9, diag.BlockNavigate.SatCount);
                // From the panel's own state: clock, guard, relay
                Assert.Equal(new DateTime(2030, 5, 6, 7, 8, 9), diag.BlockNavigate.Datetime.ToDateTime());
                // No guard command was sent, so the guard state reads Disarmed.
                Assert.Equal(DiagRcdMode.Disarmed, diag.BlockRcd.Mode);
                Assert.Equal((OutputTactic)1, diag.BlockOutputs.Outputs[1].Tactic);
                Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0, 0, 0 }, diag.BlockOutputs.Outputs.Select(o => o.State));
            }
        }

        [Fact]
        public void GuardOnOffRelayPulseAndTimeChangeThePanelAndShowInNextDiagRead()
        {
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Mirag_DT_03, 502, PASS))
            {
                // A module at address 3 answers service requests; the clock starts far from now so
                // that the later time sync is visible.
                panel.AddModule(3);
                panel.Now = new DateTime(2001, 1, 1);
                MirevelDeviceConnect device = Connect(panel);
                MirevelDeviceDiag diag = new MirevelDeviceDiag(MirevelDeviceTyp.Mirag_DT_03);

                // GuardOn / GuardOff of the read/write window (RazdelIndex 0)
                Assert.True(device.SetGuard(0, 1), device.LastError.Message);
                // Section 0 armed with no alarm reads AlarmShl 0; once loop 2 of the panel goes to
                // state 1 the mode turns Alarm with AlarmShl 1, and after disarming AlarmShl reads
                // 2.
                Assert.Equal(1, panel.GetGuard(0));
                Assert.Equal(DiagRcdMode.Armed, Diag(device, 0, diag.BlockRcd).Mode);
                Assert.Equal(0, diag.BlockRcd.AlarmShl);
                panel.SetShl(0, 2, 1);
                Assert.Equal(1, Diag(device, 0, diag.BlockShls).ShlState[2]);
                Assert.Equal(DiagRcdMode.Alarm, Diag(device, 0, diag.BlockRcd).Mode);
                Assert.Equal(1, diag.BlockRcd.AlarmShl);
                Assert.True(device.SetGuard(0, 0), device.LastError.Message);
                Assert.Equal(0, panel.GetGuard(0));
                Assert.Equal(DiagRcdMode.Disarmed, Diag(device, 0, diag.BlockRcd).Mode);
                Assert.Equal(2, diag.BlockRcd.AlarmShl);

                // RelayPulse: on, then off
                Assert.True(device.SetRele(2, true), device.LastError.Message);
                // Relay 2 goes on, then off; each change appears at index 2 of Outputs in the next
                // read.
                Assert.True(panel.GetRelay(2));
                Assert.Equal(1, Diag(device, 0, diag.BlockOutputs).Outputs[2].State);
                Assert.True(device.SetRele(2, false), device.LastError.Message);
                Assert.False(panel.GetRelay(2));
                Assert.Equal(0, Diag(device, 0, diag.BlockOutputs).Outputs[2].State);

                // SyncTime
                Assert.True(device.SetTime(), device.LastError.Message);
                // SetTime sets the panel clock from the PC clock; the next read must lie within
                // five seconds of DateTime.Now.
                Assert.True(Math.Abs((Diag(device, 0, diag.BlockNavigate).Datetime.ToDateTime() - DateTime.Now).TotalSeconds) < 5);

                // A module that gives its diagnostics by a service request (SKP): its own loops
                panel.SetShl(3, 0, 4);
                // Loop 0 of module 3 gets state 4; the service read at address 3 returns that
                // module's loops only, so the panel's loop 2 alarm is absent and the first three
                // states are 4, 0, 0.
                MirevelDiagBlockShls moduleShls = new MirevelDiagBlockShls();
                MirevelServiceBlockBase request = new MirevelServiceBlockGetShlsDiag(moduleShls);
                Assert.True(device.ReadService(3, ref request, 15000), device.LastError.Message);
                Assert.Equal(new byte[] { 4, 0, 0 }, moduleShls.ShlState.Take(3));
                device.Disconnect(false);
            }
        }

        [Fact]
        public void ServiceLogLevelsWrittenToPanelAreReadBack()
        {
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Mirag_DT_02, 503, PASS))
            {
                // A profile as the service log window makes it, a level changed in its row
                DeviceBlockLog profile = new DeviceBlockLog();
                // Factory fills the profile for the panel's type and the GPS level starts at
                // Error; IsDirty is cleared so that the row's edit can be seen to set it.
                profile.SetTypDevice(MirevelDeviceTyp.Mirag_DT_02);
                profile.Factory();
                profile.ConfigName = "Отладка GPS";
                profile.IsDirty = false;
                ServiceLogsViewModel row = new ServiceLogsViewModel(MirevelBlock.Gps);
                row.ApplyViewModel(profile, true);
                Assert.Equal(MirevelDeviceLogLevel.Error.ToText(), row.LogLevel);
                // Setting the row's level text writes through to the GPS entry of the profile's
                // Mods and marks the profile dirty.
                row.LogLevel = MirevelDeviceLogLevel.Debug.ToText();
                Assert.Equal(MirevelDeviceLogLevel.Debug, profile.Mods[(int)MirevelBlock.Gps]);
                Assert.True(profile.IsDirty);

                // OK in the window, then WriteLogConfig of the model's block
                DeviceBlockLog onModel = new DeviceBlockLog();
                // A separate block gets a copy of the profile, so the block written is not the
                // object compared against later.
                onModel.CopyConfig(profile);
                MirevelDeviceConnect device = Connect(panel);
                Assert.True(device.WriteConfig(0, onModel, -1), device.LastError.Message);

                // Read back into a fresh block: the window finds the profile it came from
                DeviceBlockBase read = new DeviceBlockLog();
                // The read fills a new block; IsSame matches it to the profile, and the untouched
                // Dvn module reads back as Off.
                Assert.True(device.ReadConfig(0, ref read, -1), device.LastError.Message);
                device.Disconnect(false);
                DeviceBlockLog readLog = (DeviceBlockLog)read;
                Assert.True(readLog.IsSame(profile));
                ServiceLogsViewModel readRow = new ServiceLogsViewModel(MirevelBlock.Gps);
                readRow.ApplyViewModel(readLog, false);
                Assert.Equal(MirevelDeviceLogLevel.Debug.ToText(), readRow.LogLevel);
                Assert.Equal(MirevelDeviceLogLevel.Off, readLog.Mods[(int)MirevelBlock.Dvn]);
            }
        }

        [Fact]
        public void CommandListRunsAgainstPanelAndReportsTheOneFailingCommand()
        {
            const uint SERIAL = 504;
            const string KEY = "A200000001B81C02";
            MirevelDeviceConfig onPanel = new MirevelDeviceConfig(MirevelDeviceTyp.Sibir_100);
            onPanel.BlockVersion.DeviceTyp = MirevelDeviceTyp.Sibir_100;
            onPanel.BlockVersion.Serial = SERIAL;
            onPanel.BlockKeysMars.Keys[2].Buffer = DallasRomId.TextToKey(KEY, 0);
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Sibir_100, SERIAL, PASS))
            {
                // The panel has every block but the tracker's
                foreach (DeviceBlockBase block in onPanel.Blocks.Where(b => b.Typ != DeviceBlockBaseTyp.SibTrack))
                    panel.SetBlock(0, block.Typ, block.Read());
                // The tracker block is set to null on the panel, so reading it fails with the
                // unknown-block result.
                panel.SetBlock(0, DeviceBlockBaseTyp.SibTrack, null);
                MirevelDeviceModel model = new MirevelDeviceModel(MirevelDeviceTyp.Sibir_100, SERIAL);
                // TimeOn 45 is the value to find on the panel after the write.
                model.Config.BlockSibTactic.TimeOn = 45;

                // Entries of the command window for the panel node, ticked (an entry's Check is
                // its block's IsWrite or IsRead; ExecCommand names the window, so it cannot be
                // made here): write the tactic, read the keys and the tracker
                model.RecursiveBlockOperationClear();
                // Ticks are cleared first; the results show that only the three set here ran.
                model.Config.BlockSibTactic.IsWrite = true;
                model.Config.BlockKeysMars.IsRead = true;
                model.Config.BlockSibTrack.IsRead = true;

                // As the read/write window runs the command: version, the write pass, the read pass
                MirevelDeviceConnect device = Connect(panel);
                DeviceBlockBase version = model.Config.BlockVersion;
                Assert.True(device.ReadConfig(model.Addr, ref version, -1), device.LastError.Message);
                var results = new List<string>();
                // Writes run before reads, each in the order of Config.Blocks; a failing block
                // adds its error text and the loop goes on, giving one result per ticked block.
                foreach (bool isRead in new[] { false, true })
                {
                    foreach (DeviceBlockBase block in model.Config.Blocks.Where(b => isRead ? b.IsRead : b.IsWrite))
                    {
                        DeviceBlockBase b = block;
                        bool ok = isRead ? device.ReadConfig(model.Addr, ref b, -1) : device.WriteConfig(model.Addr, b, -1);
                        results.Add(block.Typ + ": " + (ok ? "ОК" : device.LastError.Message));
                    }
                }
                device.Disconnect(false);

                Assert.Equal(new[]
                {
                    "SibTactic: ОК",
                    "KeysMars: ОК",
                    "SibTrack: " + MsrvCommand.GetText(MsrvCommandResult.UnknownBlock),
                }, results);
                // The panel's tactic bytes decode to 45, and the keys read put the panel's key
                // into cell 2.
                DeviceBlockSibTactic written = new DeviceBlockSibTactic();
                Assert.True(written.Write(panel.GetBlock(0, DeviceBlockBaseTyp.SibTactic)));
                Assert.Equal(45, written.TimeOn);
                Assert.Equal(KEY, model.KeyTextGet(2));
            }
        }

        [Fact]
        public void TmKeyBluetoothAndTemperatureSensorFoundOnPanelAreStoredInTheirBlocks()
        {
            const uint SERIAL = 505;
            byte[] key = DallasRomId.TextToKey("A200000001B81C02", 0);
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Sibir_100, SERIAL, PASS))
            {
                // The panel gets a module at 129, one Bluetooth device with a MAC and a name, and
                // two temperature sensors.
                panel.AddModule(129);
                panel.AddBluetooth(new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 }, "Гарнитура");
                panel.AddTemperatureSensor(0x2800000012345601UL);
                panel.AddTemperatureSensor(0x2800000012345602UL);
                MirevelDeviceConnect device = Connect(panel);
                MirevelDeviceModel model = new MirevelDeviceModel(MirevelDeviceTyp.Sibir_100, SERIAL);

                // TM key on the panel's own reader (WindowSearchTm without DeviceSti): a read with
                // no key, then the key touched; KeysControl stores it in the chosen cell as
                // KeySaveBufferAvoidDuplicates does without a duplicate (it names a message box)
                MirevelDiagBlockTouch touch = Diag(device, 0, model.Diag.BlockTouch);
                // IsNewKey is 1 only in the first read after a touch: 0 before, 1 with the key,
                // then 0 again on the next read.
                Assert.Equal(0, touch.IsNewKey);
                panel.TouchKey(0, key);
                Assert.Equal(1, Diag(device, 0, touch).IsNewKey);
                Assert.Equal(key, touch.Key.Buffer);
                Assert.Equal(0, Diag(device, 0, touch).IsNewKey);
                // No cell holds the key yet, so it is stored without the duplicate case; Mem.Clone
                // keeps the cell from sharing the touch block's array.
                Assert.DoesNotContain(model.Config.BlockKeysMars.Keys, k => Mem.Compare(k.Buffer, touch.Key.Buffer));
                model.Config.BlockKeysMars.Keys[4].Buffer = Mem.Clone(touch.Key.Buffer);
                model.Config.BlockKeysMars.IsDirty = true;
                Assert.Equal("A200000001B81C02", model.KeyTextGet(4));

                // TM key on a module (DeviceSti set): the service request answers 255s until touched
                MirevelDeviceModel module = model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Wismo218, 129);
                // AddOrReplaceModule returns the module linked back to the panel model through
                // DeviceSti; its address 129 routes the service read to that module.
                Assert.Same(model, module.DeviceSti);
                MirevelServiceBlockGetTm2 tm2 = new MirevelServiceBlockGetTm2();
                MirevelServiceBlockBase request = tm2;
                Assert.True(device.ReadService(module.Addr, ref request, 15000), device.LastError.Message);
                // Before a touch the answer is all 255s; the same request object is reused for the
                // second read.
                Assert.All(tm2.Key.Buffer, b => Assert.Equal(255, b));
                panel.TouchKey(129, key);
                Assert.True(device.ReadService(module.Addr, ref request, 15000), device.LastError.Message);
                Assert.Equal(key, tm2.Key.Buffer);

                // Bluetooth: "in progress" until the search ends; the chosen device into the block
                BluetoothId[] found;
                // SearchBluetooth returns null while the search is running, with the in-progress
                // text as the last error; the loop polls until an array comes back.
                while ((found = device.SearchBluetooth()) == null)
                    Assert.Equal("Команда выполняется", device.LastError.Message);
                // Only entries with a valid MAC count, and Single needs exactly one of them.
                BluetoothId chosen = found.Where(b => b.MAC.IsValid()).Single();
                DeviceBlockBluetooth blockBluetooth = new DeviceBlockBluetooth();
                blockBluetooth.BlueAdr = chosen.MAC;
                blockBluetooth.BlueName = chosen.BTName;
                blockBluetooth.IsDirty = true;
                Assert.Equal("Гарнитура", blockBluetooth.BlueName);
                Assert.Equal(new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 }, blockBluetooth.BlueAdr.Buffer);

                // Temperature sensors: the installed one is marked, the free one goes to slot 2
                DeviceBlockDallas blockDallas = new DeviceBlockDallas();
                blockDallas.Roms[0].Value64 = 0x2800000012345601UL;
                DallasRomId[] roms;
                while ((roms = device.SearchTemperatureSensors()) == null)
                    Assert.Equal("Команда выполняется", device.LastError.Message);
                device.Disconnect(false);
                // Zero ROMs and ROMs already in the block are dropped, leaving only the second
                // sensor, which goes into Roms[1].
                List<ulong> free = roms.Where(r => r.Value64 != 0).Select(r => r.Value64)
                    .Where(v => !blockDallas.Roms.Any(c => c.Value64 == v)).ToList();
                Assert.Equal(new[] { 0x2800000012345602UL }, free);
                blockDallas.Roms[1].Value64 = free[0];
                blockDallas.IsDirty = true;
                DeviceBlockDallas check = new DeviceBlockDallas();
                // The round trip through bytes shows that the new ROM is kept in the block's byte
                // form.
                Assert.True(check.Write(blockDallas.Read()));
                Assert.Equal(0x2800000012345602UL, check.Roms[1].Value64);
            }
        }
    }
}
