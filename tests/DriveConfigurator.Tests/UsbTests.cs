using System.Collections.Generic;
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
    /// USB search (Hardware, MirevelDeviceManagerUsb) with the panel stand-in on socat
    /// pseudo-terminal pairs, the program's end given by ProgramConfig.UsbExtraPorts.
    /// The manager reports a signed-in panel through Application.Current.Dispatcher, which cannot
    /// run here, so its runs below only meet panels that refuse its sign-in.
    /// </summary>
    [Collection("Program")]
    public class UsbTests
    {
        /// <summary>A socat pseudo-terminal pair: the panel's end and the program's end</summary>
        private class PtyPair : IDisposable
        {
            public readonly string PanelEnd;
            public readonly string ProgramEnd;
            private readonly Process _socat;

            public PtyPair(string dir, string name)
            {
                PanelEnd = Path.Combine(dir, name + "-panel");
                ProgramEnd = Path.Combine(dir, name);
                // raw and echo=0 pass bytes through unchanged and without echo; each link= makes a
                // path that the tests can use as a port name.
                _socat = Process.Start(new ProcessStartInfo("socat",
                    "pty,raw,echo=0,link=" + PanelEnd + " pty,raw,echo=0,link=" + ProgramEnd) { UseShellExecute = false });
                // Waits at most 50 × 100 ms, about 5 s, for both links to appear; the constructor
                // returns even if they have not.
                for (int i = 0; i < 50 && !(File.Exists(PanelEnd) && File.Exists(ProgramEnd)); i++)
                    Thread.Sleep(100);
            }

            /// <summary>Unplug: socat ends on SIGTERM and removes both links</summary>
            public void Dispose()
            {
                // pair.Dispose() is called inside the using blocks, so the using's own Dispose
                // arrives after socat has exited and must return here.
                if (_socat.HasExited)
                    return;
                // Sends SIGTERM through kill rather than using Process.Kill, which on Unix sends
                // SIGKILL and gives socat no chance to remove the links.
                Process.Start(new ProcessStartInfo("kill", "-TERM " + _socat.Id) { UseShellExecute = false }).WaitForExit();
                _socat.WaitForExit();
            }
        }

        private static string Log(string dir)
        {
            try
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a log not yet written reads as "" and polling goes on.
                return File.ReadAllText(Path.Combine(dir, Program.LOG_FILE_NAME));
            }
            catch (IOException)
            {
                return "";
            }
        }

        private static bool WaitLog(string dir, string text)
        {
            // Polls for at most 200 × 100 ms, about 20 s, which leaves the manager's thread
            // several search rounds.
            for (int i = 0; i < 200; i++)
            {
                if (Log(dir).Contains(text))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void PortWherePanelAnswersIsListedSignedInAsTheManagerDoesAndDroppedWhenUnplugged()
        {
            string dir = TestDirs.Make();
            Program.DirName = dir;
            using (PtyPair idle = new PtyPair(dir, "idle"))
            using (PtyPair pair = new PtyPair(dir, "usb"))
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Sibir_100, 777, PanelStandIn.FACTORY_LINK_PASS))
            {
                // Nothing listens on the idle pair, so it checks that a silent port is left out of
                // the list.
                Program.Config.UsbExtraPorts = new string[] { idle.ProgramEnd, pair.ProgramEnd };
                panel.StartSerial(pair.PanelEnd);

                // The manager searches again and again; the stand-in may need a moment to start reading
                List<string> found = Hardware.GetListMirevelUsb();
                for (int i = 0; i < 20 && !found.Contains(pair.ProgramEnd); i++)
                    found = Hardware.GetListMirevelUsb();
                Assert.Contains(pair.ProgramEnd, found);
                Assert.DoesNotContain(idle.ProgramEnd, found);

                // The connection the manager makes for a new port
                MirevelDeviceConnect dev = new MirevelDeviceConnect(pair.ProgramEnd, "11111", MirevelDeviceTyp.Unknow, 0);
                // Passing LastError.Message as the assertion text shows why the sign-in failed.
                Assert.True(dev.EncryptedVersion(), dev.LastError.Message);
                Assert.Equal(777u, dev.Version.Serial);
                Assert.Equal(pair.ProgramEnd, dev.Channel.LinkName);
                Assert.Contains(pair.ProgramEnd, Hardware.GetListMirevelUsb());

                // Ends socat inside the block, so the link disappears and the next search no
                // longer finds the port.
                pair.Dispose();
                Assert.DoesNotContain(pair.ProgramEnd, Hardware.GetListMirevelUsb());
            }
            // Program.Config is shared by the "Program" collection, so the list is emptied to keep
            // later tests from searching removed links.
            Program.Config.UsbExtraPorts = new string[0];
        }

        [Fact]
        public void IdentifyingAPanelLeavesItsPortFreeForTheFactoryReset()
        {
            using (PtyPair pair = new PtyPair(TestDirs.Make(), "usb"))
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Sibir_100, 777, PanelStandIn.FACTORY_LINK_PASS))
            {
                panel.StartSerial(pair.PanelEnd);
                // The connection the manager makes and keeps for the panel
                MirevelDeviceConnect dev = new MirevelDeviceConnect(pair.ProgramEnd, "11111", MirevelDeviceTyp.Unknow, 0);
                Assert.True(dev.EncryptedVersion(), dev.LastError.Message);
                // The identifying connection must leave the port closed, or the second connection
                // opened just below could not use it.
                Assert.False(ChannelSerial.IsPortOpenByLink(pair.ProgramEnd));

                // The factory reset's steps (window.writereadbase, Factory)
                MirevelDeviceConnect sdc = new MirevelDeviceConnect(pair.ProgramEnd, "11111", MirevelDeviceTyp.Unknow, 0);
                Assert.True(sdc.UnencryptedVersion(), sdc.LastError.Message);
                Assert.Equal(dev.Version.Serial, sdc.Version.Serial);
                Assert.True(sdc.UnencryptedFactory(), sdc.LastError.Message);
                Assert.Equal(1, panel.FactoryCount);
            }
        }

        [Fact]
        public void ManagerTriesPlainSignInOnlyWhereTheSettingAllowsAndNoticesAnUnpluggedPort()
        {
            string dir = TestDirs.Make();
            // The expected log lines are built from MsrvCommand's own text for the refusal, so
            // they match what the manager writes.
            string wrongPassword = MsrvCommand.GetText(MsrvCommandResult.WrongPassword);
            // The manager signs in with the factory password; this panel has another one
            using (PtyPair pair = new PtyPair(dir, "usb"))
            using (PanelStandIn panel = new PanelStandIn(MirevelDeviceTyp.Sibir_100, 777, "2468"))
            {
                panel.StartSerial(pair.PanelEnd);
                Program.Config.UsbExtraPorts = new string[] { pair.ProgramEnd };
                string encryptedError = "Ошибка подключения устройства (шифрованным типом авторизации) " + pair.ProgramEnd + ", " + wrongPassword;
                string plainError = "Ошибка подключения устройства (нешифрованным типом авторизации) " + pair.ProgramEnd + ", " + wrongPassword;

                string encryptedDir = Path.Combine(dir, "encrypted");
                Directory.CreateDirectory(encryptedDir);
                // Each manager gets its own directory and log, so the check after the run sees
                // only this manager's lines.
                Program.DirName = encryptedDir;
                MirevelDeviceManagerUsb encrypted = new MirevelDeviceManagerUsb(UsbAuthType.Encrypted);
                try
                {
                    Assert.True(WaitLog(encryptedDir, encryptedError), Log(encryptedDir));
                }
                finally
                {
                    // Stopped in finally so the thread stops polling the port even when the wait
                    // fails.
                    encrypted.StopThread();
                }
                Assert.DoesNotContain("(нешифрованным типом авторизации)", Log(encryptedDir));
                // A refused sign-in leaves no device in the manager.
                Assert.Empty(encrypted.Devices);

                string fallbackDir = Path.Combine(dir, "fallback");
                Directory.CreateDirectory(fallbackDir);
                Program.DirName = fallbackDir;
                MirevelDeviceManagerUsb fallback = new MirevelDeviceManagerUsb(UsbAuthType.EncryptedThenUnencrypted);
                try
                {
                    Assert.True(WaitLog(fallbackDir, plainError), Log(fallbackDir));
                    // Unplugs while the fallback manager still runs, so its log must then report
                    // the lost port.
                    pair.Dispose();
                    Assert.True(WaitLog(fallbackDir, "Потеряно устройство " + pair.ProgramEnd), Log(fallbackDir));
                }
                finally
                {
                    fallback.StopThread();
                }
                Assert.Empty(fallback.Devices);
            }
            Program.Config.UsbExtraPorts = new string[0];
        }
    }
}
