using System.Collections.Generic;
using DeviceStandIn;
using ServerStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// The server connection (ProtoMjgs, MirevelDeviceConnect of the server kind,
    /// MirevelDeviceManagerPcn) against the server stand-in on 127.0.0.1. The manager reports
    /// panels through Application.Current.Dispatcher, which does not load here: the manager is
    /// driven with a server that holds no panels, the panel list below it.
    /// </summary>
    public class ServerTests
    {
        private const string USER = "oper";
        private const string PASS = "secret";
        private const uint SERIAL1 = 100001;
        private const uint SERIAL2 = 100002;
        private const string LINK_PASS = "2468";

        private static PcnStandIn Server(uint version, PanelStandIn panel1, PanelStandIn panel2)
        {
            // Each test uses the same credentials and server id 77, with the protocol version it
            // passes in.
            PcnStandIn server = new PcnStandIn(USER, PASS, version, 77);
            server.AddGroup(5, "Стоянка");
            // The last argument is the object's starting online state, read back as bit 0 of
            // _nDynamicState: object 1 starts online and object 2 offline. Only object 1 has a
            // settings string.
            server.AddObject(1, 5, "Машина 1", "Timer.2=60", panel1, true);
            server.AddObject(2, 5, "Машина 2", "", panel2, false);
            return server;
        }

        [Fact]
        public void ManagerConnectsWithRightCredentialsAndRefusesWrongOnes()
        {
            using (PcnStandIn server = new PcnStandIn(USER, PASS, 0x00020002, 77))
            {
                int port = server.Start(0);
                string dllPath = "";

                MirevelDeviceManagerPcn manager = new MirevelDeviceManagerPcn(false);
                Assert.True(manager.DoPcnConnect("127.0.0.1", port, USER, PASS, ref dllPath, false, 0), manager.ConnectError);
                Assert.Equal("Подключен к серверу Мираж Драйв версии 2.2 [ID:77]", manager.ConnectOk);
                Assert.True(manager.IsConnected);
                manager.DoPcnDisconnect();
                Assert.False(manager.IsConnected);

                MirevelDeviceManagerPcn wrong = new MirevelDeviceManagerPcn(false);
                // A wrong password and a wrong user name give the same error text, and neither
                // leaves the manager connected.
                Assert.False(wrong.DoPcnConnect("127.0.0.1", port, USER, "secret2", ref dllPath, false, 0));
                Assert.Equal("Неверное имя пользователя или пароль", wrong.ConnectError);
                Assert.False(wrong.DoPcnConnect("127.0.0.1", port, "oper2", PASS, ref dllPath, false, 0));
                Assert.Equal("Неверное имя пользователя или пароль", wrong.ConnectError);
                Assert.False(wrong.IsConnected);
            }
        }

        /// <summary>
        /// The objects as the manager reads them (ThrPcnRpc_GetObjectListMD): device number and
        /// online bit of each, name where the record has it
        /// </summary>
        private static List<MD_ObjectData> ReadObjects(ProtoMjgs prot)
        {
            List<MD_ObjectData> list = new List<MD_ObjectData>();
            // The state command is used from version 0x00020002 upward unless
            // IsBeforeVersionDecrease is set; otherwise the plain list command is sent. For
            // example, 0x00020001 takes the list command.
            bool isStates = prot.PcnVersion >= 0x00020002 && !prot.IsBeforeVersionDecrease;
            MjgsPacket packet = prot.MjgsSendPacketGetAnswer(isStates ? ProtoMjgs.CMD_OBJECT_STATES : ProtoMjgs.CMD_OBJECT_LIST, null, 0, 0);
            Assert.NotNull(packet);
            int index = 0, count = 0;
            // For the list answer this first Int32 is the record count. For the state answer the
            // count comes from the second read below, which overwrites this value.
            Assert.True(MS_Base.LoadBytes_Int32(packet._pData, ref index, ref count));
            // The 168 answer leads with its record length, then the count
            if (isStates)
                Assert.True(MS_Base.LoadBytes_Int32(packet._pData, ref index, ref count));
            for (int i = 0; i < count; i++)
            {
                MD_ObjectData obj = new MD_ObjectData();
                Assert.True(isStates ? obj.LoadBytesEx(packet._pData, ref index)
                    : obj.LoadBytes(packet._pData, ref index, prot.PcnVersion, prot.IsBeforeVersionDecrease));
                list.Add(obj);
            }
            // Every byte must be consumed. A record layout that does not match the version fails
            // here even if each separate load succeeded.
            Assert.Equal(packet._pData.Length, index);
            return list;
        }

        /// <summary>
        /// Three versions: 0x00020001 is below the state-command threshold, 0x00020002 is at it,
        /// and 0x00040009 is above it.
        /// </summary>
        [Theory]
        [InlineData(0x00020002u)]
        [InlineData(0x00020001u)]
        [InlineData(0x00040009u)]
        public void PanelListAndOnlineStatesParseFromTheServerRecordsAndFollowAPanelGoingOffline(uint version)
        {
            PanelStandIn panel1 = new PanelStandIn(MirevelDeviceTyp.Sibir_100, SERIAL1, LINK_PASS);
            PanelStandIn panel2 = new PanelStandIn(MirevelDeviceTyp.Sibir_100, SERIAL2, LINK_PASS);
            using (PcnStandIn server = Server(version, panel1, panel2))
            {
                MirevelDeviceConnect pcn = new MirevelDeviceConnect(false, "127.0.0.1", server.Start(0), USER, PASS);
                // Connecting with Unknow and serial 0 signs in without picking a panel. The link
                // then reports PcnDrive and exposes its ProtoMjgs.
                Assert.True(pcn.Connect(MirevelDeviceTyp.Unknow, 0, null), pcn.LastError.Message);
                Assert.Equal(DeviceConnectTyp.PcnDrive, pcn.ConnectTyp);
                ProtoMjgs prot = (ProtoMjgs)pcn.Prot;
                Assert.Equal(version, prot.PcnVersion);
                Assert.Equal(77u, prot.PcnId);

                List<MD_ObjectData> objects = ReadObjects(prot);
                Assert.Equal(new[] { (int)SERIAL1, (int)SERIAL2 }, objects.ConvertAll(o => o._nDeviceNumber));
                // Bit 0 of the dynamic state is the online flag: 1 for the first object and 0 for
                // the second, as set up in Server.
                Assert.Equal(new[] { 1, 0 }, objects.ConvertAll(o => o._nDynamicState & 1));
                // Name, settings and group are checked only for the other two versions.
                if (version != 0x00020002)
                {
                    Assert.Equal("Машина 1", objects[0]._strName);
                    Assert.Equal("Timer.2=60", objects[0]._strSettings);
                    Assert.Equal(5, objects[1]._nGroup);
                }

                // Swapping the online states and reading again shows that the list reflects the
                // server's current state.
                server.SetOnline(SERIAL1, false);
                server.SetOnline(SERIAL2, true);
                objects = ReadObjects(prot);
                Assert.Equal(new[] { 0, 1 }, objects.ConvertAll(o => o._nDynamicState & 1));

                // The device list carries passwords: encrypted after its 4-byte count
                MjgsPacket devices = prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_DEVICE_LIST, null, 0, 0);
                // Parsing starts at byte 4 on the partially decrypted copy. The raw bytes differ
                // from that copy, so decryption did change them. Only the first record is checked.
                Assert.Equal(4, devices._nEncryptedFrom);
                int index = 4;
                MS_DeviceData device = new MS_DeviceData();
                Assert.True(device.LoadBytes(devices._pDataPartiallyDecrypted, ref index, version, false));
                Assert.Equal((int)SERIAL1, device._nNumber);
                Assert.NotEqual(devices._pData, devices._pDataPartiallyDecrypted);

                MjgsPacket groups = prot.MjgsSendPacketGetAnswer(ProtoMjgs.CMD_GROUP_LIST, null, 0, 0);
                index = 0;
                MS_GroupData group = new MS_GroupData();
                // There is one group, so its record must take up the whole payload.
                Assert.True(group.LoadBytes(groups._pData, ref index, version));
                Assert.Equal("Стоянка", group._strName);
                Assert.Equal(groups._pData.Length, index);
                pcn.Disconnect(false);
            }
        }

        [Fact]
        public void ConfigBlockIsReadAndWrittenThroughTheServerWhileThePanelIsOnline()
        {
            PanelStandIn panel1 = new PanelStandIn(MirevelDeviceTyp.Sibir_100, SERIAL1, LINK_PASS);
            PanelStandIn panel2 = new PanelStandIn(MirevelDeviceTyp.Sibir_100, SERIAL2, LINK_PASS);
            DeviceBlockSibTactic onPanel = new DeviceBlockSibTactic();
            // The panel's block starts from factory values with one field changed, so the value
            // read back must have come from the panel.
            onPanel.Factory();
            onPanel.MasterTactic = SibirMasterTactic.SibirOnly;
            panel1.SetBlock(0, DeviceBlockBaseTyp.SibTactic, onPanel.Read());
            using (PcnStandIn server = Server(0x00020002, panel1, panel2))
            {
                MirevelDeviceConnect pcn = new MirevelDeviceConnect(false, "127.0.0.1", server.Start(0), USER, PASS);
                // Connecting with a type and serial targets that panel through the server.
                Assert.True(pcn.Connect(MirevelDeviceTyp.Sibir_100, SERIAL1, null), pcn.LastError.Message);

                DeviceBlockBase read = new DeviceBlockSibTactic();
                Assert.True(pcn.ReadConfig(0, ref read, -1), pcn.LastError.Message);
                Assert.Equal(SibirMasterTactic.SibirOnly, ((DeviceBlockSibTactic)read).MasterTactic);

                ((DeviceBlockSibTactic)read).MasterTactic = SibirMasterTactic.StuffOnly;
                Assert.True(pcn.WriteConfig(0, read, -1), pcn.LastError.Message);
                // The panel's stored bytes equal the bytes of the written block.
                Assert.Equal(read.Read(), panel1.GetBlock(0, DeviceBlockBaseTyp.SibTactic));

                // After a restart the server signs in to the panel again; the link to it stays
                Assert.True(pcn.RemoteRestart(), pcn.LastError.Message);
                Assert.Equal(1, panel1.RestartCount);
                Assert.True(pcn.IsConnected);
                Assert.True(pcn.ReadConfig(0, ref read, -1), pcn.LastError.Message);

                // The second panel is offline, and a panel the server does not know
                pcn.PcnApplySameTypSerial(MirevelDeviceTyp.Sibir_100, SERIAL2);
                Assert.False(pcn.ReadConfig(0, ref read, -1));
                Assert.Equal("Устройство не на связи с сервером", pcn.LastError.Message);
                pcn.PcnApplySameTypSerial(MirevelDeviceTyp.Sibir_100, 999);
                Assert.False(pcn.ReadConfig(0, ref read, -1));
                Assert.Equal("Устройства нет в списке сервера", pcn.LastError.Message);
                pcn.Disconnect(false);
                Assert.False(pcn.IsConnected);
            }
        }
    }
}
