using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DeviceStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// MirevelDeviceConnect against the panel stand-in on 127.0.0.1 (TCP and HTTP) and over a
    /// socat pseudo-terminal pair (serial)
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Type, serial and password the panel is created with; a connection must present the same
        /// ones to sign in.
        /// </summary>
        private const MirevelDeviceTyp TYP = MirevelDeviceTyp.Mirag_DT_03;
        private const uint SERIAL = 4321;
        private const string PASS = "2468";

        /// <summary>A block sent in 3 parts</summary>
        private class PartsBlock : DeviceBlockBase
        {
            /// <summary>
            /// Ten bytes is the only length OnWrite accepts, so a read in parts passes only once
            /// all parts are joined.
            /// </summary>
            public byte[] Bytes = new byte[10];
            public PartsBlock() : base(DeviceBlockBaseTyp.Outputs2Remote) { }
            /// <summary>
            /// Returning 3 makes WriteConfig and ReadConfig run with part indexes 0 to 2, while -1
            /// moves the whole block in one exchange.
            /// </summary>
            public override int GetPartialParts() { return 3; }
            protected override void OnFactory() { }
            /// <summary>
            /// Clone hands out a copy, so later changes to Bytes do not alter a buffer already
            /// given out.
            /// </summary>
            protected override byte[] OnRead() { return (byte[])Bytes.Clone(); }
            protected override bool OnWrite(byte[] buffer)
            {
                // Any other length is refused, and the stored bytes stay as they were.
                if (buffer.Length != 10)
                    return false;
                Bytes = buffer;
                return true;
            }
        }

        /// <summary>A diagnostic block of a byte and a 16-bit value, read in 2 parts</summary>
        private class TwoPartDiag : MirevelDiagBlockBase
        {
            public byte Mode;
            public ushort Value;
            /// <summary>
            /// Type 12 is the number the diagnostic test stores on the panel with SetDiag, so the
            /// read finds that entry.
            /// </summary>
            public TwoPartDiag() : base((MirevelDiagBlockTyp)12) { }
            public override int GetPartialParts() { return 2; }
            /// <summary>
            /// Mode comes first, then Value with its low byte first, so 0x1234 goes out as 0x34,
            /// 0x12.
            /// </summary>
            protected override byte[] OnRead() { return new byte[] { Mode, (byte)Value, (byte)(Value >> 8) }; }
            protected override bool OnWrite(byte[] buffer)
            {
                ByteList list = new ByteList(buffer);
                Mode = list.GetByte8();
                // GetByte16 takes the low byte first: the panel's bytes { 1, 0x34, 0x12 } give
                // Mode 1 and Value 0x1234.
                Value = list.GetByte16();
                return true;
            }
        }

        private class EchoService : MirevelServiceBlockBase
        {
            public byte[] Answer;
            /// <summary>
            /// Type 1 matches the entry the panel is given with SetService.
            /// </summary>
            public EchoService() : base((MirevelServiceBlockTyp)1) { }
            protected override byte[] OnRead() { return new byte[] { 7 }; }
            /// <summary>
            /// The panel's answer is kept whole in Answer so the test can compare it byte for byte.
            /// </summary>
            protected override bool OnWrite(byte[] buffer) { Answer = buffer; return true; }
        }

        /// <summary>
        /// Only the port and the password vary between TCP connections; type and serial are always
        /// the test's constants.
        /// </summary>
        private static MirevelDeviceConnect Tcp(int port, string pass)
        {
            return new MirevelDeviceConnect("127.0.0.1", port.ToString(), pass, TYP, SERIAL);
        }

        [Fact]
        public void SignInWithRightPasswordAndRefusesWrongOnePlainAndEncrypted()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                int port = panel.StartTcp(0);

                MirevelDeviceConnect plain = Tcp(port, PASS);
                // UnencryptedVersion signs in without encryption and fills Version, from which the
                // serial and type are checked.
                Assert.True(plain.UnencryptedVersion(), plain.LastError.Message);
                Assert.Equal(SERIAL, plain.Version.Serial);
                Assert.Equal(TYP, plain.Version.Typ);
                plain.Disconnect(false);

                MirevelDeviceConnect encrypted = Tcp(port, PASS);
                Assert.True(encrypted.EncryptedVersion(), encrypted.LastError.Message);
                Assert.True(encrypted.Connect(TYP, SERIAL, null));
                encrypted.Disconnect(false);

                // A wrong password is refused in both plain and encrypted form, with the
                // WrongPassword text in LastError each time, and Connect then leaves no open link.
                MirevelDeviceConnect wrong = Tcp(port, "1111");
                Assert.False(wrong.UnencryptedVersion());
                Assert.Equal(MsrvCommand.GetText(MsrvCommandResult.WrongPassword), wrong.LastError.Message);
                Assert.False(wrong.EncryptedVersion());
                Assert.Equal(MsrvCommand.GetText(MsrvCommandResult.WrongPassword), wrong.LastError.Message);
                Assert.False(wrong.Connect(TYP, SERIAL, null));
                Assert.False(wrong.IsConnected);

                // The right password on a panel with another serial number is not taken
                MirevelDeviceConnect other = new MirevelDeviceConnect("127.0.0.1", port.ToString(), PASS, TYP, SERIAL + 1);
                Assert.False(other.Connect(TYP, SERIAL + 1, null));
                Assert.StartsWith("Подключено другое устройство", other.LastError.Message);
            }
        }

        [Fact]
        public void ConfigBlockWrittenIsReadBackIntoFreshBlockWholeAndInParts()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                // Only address 3 gets a module, which keeps address 5 empty for the no-answer case
                // further down.
                panel.AddModule(3);
                MirevelDeviceConnect device = Tcp(panel.StartTcp(0), PASS);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);

                DeviceBlockSibCalib_0_1 written = new DeviceBlockSibCalib_0_1();
                written.CommonBlock.PointsCount = 5;
                written.CommonBlock.Pair[4].PointIn = 1.5f;
                written.CommonBlock.Pair[4].PointReal = 42f;
                // Part index -1 sends the block in one exchange, after which the panel holds
                // exactly the bytes Read gives.
                Assert.True(device.WriteConfig(0, written, -1), device.LastError.Message);
                Assert.Equal(written.Read(), panel.GetBlock(0, DeviceBlockBaseTyp.SibCalib_0_1));

                DeviceBlockBase fresh = new DeviceBlockSibCalib_0_1();
                // ReadConfig takes the block by ref, so the result is read from fresh after the
                // call.
                Assert.True(device.ReadConfig(0, ref fresh, -1), device.LastError.Message);
                DeviceBlockSibCalib_0_1 read = (DeviceBlockSibCalib_0_1)fresh;
                Assert.Equal(5, read.CommonBlock.PointsCount);
                Assert.Equal(1.5f, read.CommonBlock.Pair[4].PointIn);
                Assert.Equal(42f, read.CommonBlock.Pair[4].PointReal);

                // A block in parts, on the module at RS-485 address 3
                PartsBlock parts = new PartsBlock { Bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 } };
                // Parts go out in order 0, 1, 2, and the panel's copy matches only after the
                // third.
                for (int p = 0; p < 3; p++)
                    Assert.True(device.WriteConfig(3, parts, p), device.LastError.Message);
                Assert.Equal(parts.Bytes, panel.GetBlock(3, DeviceBlockBaseTyp.Outputs2Remote));
                DeviceBlockBase freshParts = new PartsBlock();
                for (int p = 0; p < 3; p++)
                    Assert.True(device.ReadConfig(3, ref freshParts, p), device.LastError.Message);
                Assert.Equal(parts.Bytes, ((PartsBlock)freshParts).Bytes);

                // No module at address 5: the text the read/write window recognises
                Assert.False(device.ReadConfig(5, ref fresh, -1));
                Assert.Equal(MsrvCommand.GetText(MsrvCommandResult.DevNoAnswer), device.LastError.Message);
                device.Disconnect(false);
            }
        }

        [Fact]
        public void BlockInPartsIsFilledWhenTheConnectionIsReplacedBetweenParts()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                // The panel gets the block before the port opens, so the very first read already
                // finds it.
                byte[] bytes = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
                panel.SetBlock(0, DeviceBlockBaseTyp.Outputs2Remote, bytes);
                int port = panel.StartTcp(0);
                DeviceBlockBase block = new PartsBlock();

                MirevelDeviceConnect device = Tcp(port, PASS);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                Assert.True(device.ReadConfig(0, ref block, 0), device.LastError.Message);
                Assert.True(device.ReadConfig(0, ref block, 1), device.LastError.Message);
                // As the read/write window's retry: the link is dropped and a new connection made
                device.Disconnect(true);
                device = Tcp(port, PASS);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                // The same block object carries parts 0 and 1 across the new connection, so
                // reading part 2 completes all ten bytes.
                Assert.True(device.ReadConfig(0, ref block, 2), device.LastError.Message);
                Assert.Equal(bytes, ((PartsBlock)block).Bytes);
                device.Disconnect(false);
            }
        }

        [Fact]
        public void DiagnosticAndServiceBlocksAreReadFromThePanel()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                // Mode 1 followed by 0x1234 low byte first, the layout TwoPartDiag reads.
                panel.SetDiag(0, 12, new byte[] { 1, 0x34, 0x12 });
                panel.SetService(0, 1, new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 });
                MirevelDeviceConnect device = Tcp(panel.StartTcp(0), PASS);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);

                MirevelDiagBlockBase diag = new TwoPartDiag();
                Assert.True(device.ReadDiag(0, ref diag, -1), device.LastError.Message);
                Assert.Equal(1, ((TwoPartDiag)diag).Mode);
                Assert.Equal(0x1234, ((TwoPartDiag)diag).Value);

                MirevelDiagBlockBase inParts = new TwoPartDiag();
                // The loop bound comes from the block itself, so each part index from 0 up is
                // asked for once.
                for (int p = 0; p < diag.DiagGetPartialParts(); p++)
                    Assert.True(device.ReadDiag(0, ref inParts, p), device.LastError.Message);
                Assert.Equal(0x1234, ((TwoPartDiag)inParts).Value);

                MirevelServiceBlockBase service = new EchoService();
                Assert.True(device.ReadService(0, ref service, 15000), device.LastError.Message);
                Assert.Equal(new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 }, ((EchoService)service).Answer);
                device.Disconnect(false);
            }
        }

        [Fact]
        public void GuardReleTimeRestartAndErrorAnswerAsLastError()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                // A fixed past time on the panel means the later check passes only if SetTime
                // really wrote the computer's clock.
                panel.Now = new DateTime(2001, 1, 1, 12, 0, 0);
                MirevelDeviceConnect device = Tcp(panel.StartTcp(0), PASS);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);

                Assert.True(device.SetGuard(1, 1), device.LastError.Message);
                Assert.Equal(1, panel.GetGuard(1));
                // Guarding section 1 leaves section 0 untouched.
                Assert.Equal(0, panel.GetGuard(0));
                Assert.True(device.SetGuard(1, 0));
                Assert.Equal(0, panel.GetGuard(1));

                Assert.True(device.SetRele(3, true), device.LastError.Message);
                Assert.True(panel.GetRelay(3));
                Assert.False(panel.GetRelay(2));

                Assert.True(device.SetTime(), device.LastError.Message);
                Assert.True(Math.Abs((panel.Now - DateTime.Now).TotalSeconds) < 5);

                // The panel's error text becomes LastError; the link stays up
                Assert.False(device.SetGuard(10, 1));
                // The panel's text counts sections from one, so index 10 is reported as section
                // 11.
                Assert.Equal("Раздел 11 не существует", device.LastError.Message);
                // An error answer is still an answer, so DisconnectIfNotResponding keeps the link
                // open.
                device.DisconnectIfNotResponding();
                Assert.True(device.IsConnected);

                Assert.True(device.RemoteRestart(), device.LastError.Message);
                Assert.Equal(1, panel.RestartCount);
                // After a remote restart the link is closed, and a fresh Connect is needed before
                // any further command.
                Assert.False(device.IsConnected);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                device.Disconnect(false);
            }
        }

        [Fact]
        public void PanelCommandsReachThePanelState()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                panel.AddModule(2);
                panel.AddBluetooth(new byte[] { 1, 2, 3, 4, 5, 6 }, "Датчик");
                panel.AddTemperatureSensor(0x2800000012345678UL);
                panel.SetAnalogIn(6, 1.25f, 30f);
                panel.SetTelemEx(new float[] { -5.5f, 21f });
                MirevelDeviceConnect device = Tcp(panel.StartTcp(0), PASS);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);

                Assert.True(device.BatteryHoursSet(2, 1234), device.LastError.Message);
                Assert.Equal(1234u, panel.GetBatteryHours(2));
                int hours = 0;
                Assert.True(device.BatteryHoursGet(2, ref hours));
                Assert.Equal(1234, hours);

                // Step 2 fails until step 1 has prepared the write; step 1 with null does that,
                // and then step 2 stores the eight bytes on the panel.
                Assert.False(device.KeysSecretWrite(0, 2, new byte[8]));
                Assert.Equal("Запись секрета не подготовлена", device.LastError.Message);
                Assert.True(device.KeysSecretWrite(0, 1, null));
                Assert.True(device.KeysSecretWrite(0, 2, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, panel.KeysSecret);

                // A search answers "in progress" first, as the search windows expect
                Assert.Null(device.SearchBluetooth());
                Assert.Equal(MsrvCommand.GetText(MsrvCommandResult.InProgress), device.LastError.Message);
                BluetoothId[] found = device.SearchBluetooth();
                // The answer has five slots, and the one added device fills the first.
                Assert.Equal(5, found.Length);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, found[0].MAC.Buffer);
                Assert.Equal("Датчик", found[0].BTName);
                Assert.Null(device.SearchTemperatureSensors());
                DallasRomId[] roms = device.SearchTemperatureSensors();
                // The answer has eight slots: the added sensor is first and the unused slots read
                // as zero.
                Assert.Equal(8, roms.Length);
                Assert.Equal(0x2800000012345678UL, roms[0].Value64);
                Assert.Equal(0UL, roms[1].Value64);

                float value = 0, real = 0;
                Assert.True(device.GetSibAnalogIn(6, ref value, ref real));
                Assert.Equal(1.25f, value);
                Assert.Equal(30f, real);
                // An empty array goes in by ref, and GetTelemExDiag replaces it with the panel's
                // two values.
                float[] temps = new float[0];
                Assert.True(device.GetTelemExDiag(ref temps));
                Assert.Equal(new float[] { -5.5f, 21f }, temps);

                // The power value 70 passed in is the one the panel records.
                Assert.True(device.DiagKtsVibroTest(70));
                Assert.Equal(70u, panel.KtsVibroPower);
                // The loader answers a firmware packet with its result and number
                Assert.Equal(new byte[] { (byte)SbinResult.FormatWrong, 0, 0 }, device.WriteSbinPacket(0, new byte[] { 0x55, 1, 2 }));

                // Factory reset: default link password, the link is closed
                Assert.True(device.UnencryptedFactory(), device.LastError.Message);
                Assert.Equal(1, panel.FactoryCount);
                Assert.Equal("11111", panel.LinkPass);
                Assert.False(device.IsConnected);
            }
        }

        [Fact]
        public void WebKindCarriesFramesOverHttpWithToken()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                int port = panel.StartHttp(0, "secret-token");

                // The constructor taking host:port and a token chooses the web kind, as ConnectTyp
                // Wia confirms.
                MirevelDeviceConnect device = new MirevelDeviceConnect("127.0.0.1:" + port, "secret-token");
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                Assert.Equal(DeviceConnectTyp.Wia, device.ConnectTyp);
                Assert.True(device.SetRele(0, true), device.LastError.Message);
                Assert.True(panel.GetRelay(0));
                device.Disconnect(false);

                MirevelDeviceConnect wrong = new MirevelDeviceConnect("127.0.0.1:" + port, "other");
                Assert.False(wrong.Connect(TYP, SERIAL, null));
                // A wrong token fails at Connect with the web server's own message.
                Assert.Equal("Неверный токен доступа web сервера", wrong.LastError.Message);
            }
        }

        [Fact]
        public void SerialLinkOverPseudoTerminalPair()
        {
            string dir = TestDirs.Make();
            string devicePath = Path.Combine(dir, "panel");
            string programPath = Path.Combine(dir, "program");
            // socat creates two linked pseudo-terminals under fixed names in the test folder; the
            // panel opens one end and the program the other.
            Process socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + devicePath + " pty,raw,echo=0,link=" + programPath) { UseShellExecute = false });
            try
            {
                // socat creates the links after it starts, so the test waits up to 50 × 100 ms,
                // about five seconds, for both to appear.
                for (int i = 0; i < 50 && !(File.Exists(devicePath) && File.Exists(programPath)); i++)
                    Thread.Sleep(100);
                using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
                {
                    panel.StartSerial(devicePath);
                    MirevelDeviceConnect device = new MirevelDeviceConnect(programPath, 115200, PASS, TYP, SERIAL);
                    Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                    // LinkName shows that the connection opened the program's end of the pair.
                    Assert.Equal(programPath, device.Channel.LinkName);

                    PartsBlock block = new PartsBlock { Bytes = new byte[] { 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 } };
                    Assert.True(device.WriteConfig(0, block, -1), device.LastError.Message);
                    DeviceBlockBase fresh = new PartsBlock();
                    Assert.True(device.ReadConfig(0, ref fresh, -1), device.LastError.Message);
                    Assert.Equal(block.Bytes, ((PartsBlock)fresh).Bytes);
                    Assert.True(device.SetGuard(0, 1));
                    Assert.Equal(1, panel.GetGuard(0));
                    device.Disconnect(false);
                    // Disconnect closes the serial channel as well as the session.
                    Assert.False(device.Channel.IsOpen);
                }
            }
            finally
            {
                // Killing socat in finally removes the pseudo-terminals even when an assert fails.
                socat.Kill();
                socat.WaitForExit();
            }
        }
    }
}
