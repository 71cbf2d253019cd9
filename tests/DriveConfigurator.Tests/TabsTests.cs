/*
 * Drives the tab view models against a Sibir_100 model: inputs and outputs, guard, telemetry,
 * voice, notify, keys and networks. Each edit is checked in a block rebuilt from the edited
 * block's own bytes. NewSibir makes the model, and blocks that this configuration lacks are
 * created and set on it by hand. WithoutCtor makes a view model without running its constructor,
 * and Sent round-trips a block through Read and Write. Several tests clear IsDirty after setup so
 * that the later checks show the edit itself marked the block. Two tests also pass the model
 * through XmlSerializer and ProcessAfterDeserialize.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Edits made through the tabs' view models land in the model's blocks, mark them dirty and
    /// survive the blocks' bytes (what the next write sends). Sibir_100 is used: configurations
    /// with an Outputs block cannot be made here. The guard and telemetry view models build combo
    /// boxes in their constructors, so they are made without them; their setters touch only the
    /// model.
    /// </summary>
    public class TabsTests
    {
        private static MirevelDeviceModel NewSibir()
        {
            // TreeStructure is set here because the tests below write tab names to it and
            // serialize it.
            MirevelDeviceModel model = new MirevelDeviceModel(MirevelDeviceTyp.Sibir_100, 7001);
            model.TreeStructure = new DeviceTreeStructure();
            return model;
        }

        // A view model without its constructor, with the given private fields set
        private static T WithoutCtor<T>(params (string Field, object Value)[] fields)
        {
            // GetUninitializedObject runs no constructor and no field initializer, so every field
            // not named here stays null or zero. If GetField finds no field of that name it
            // returns null, and SetValue then throws.
            T vm = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach ((string field, object value) in fields)
                typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, value);
            return vm;
        }

        // The block as the panel gets it: its bytes read into a new block of the same type
        private static T Sent<T>(T block) where T : DeviceBlockBase, new()
        {
            T copy = new T();
            // Write must accept the bytes that Read produced, and the copy holds only what
            // survived that round trip.
            Assert.True(copy.Write(block.Read()));
            return copy;
        }

        [Fact]
        public void TacticInputsAndOutputsEditsReachTheTacticBlock()
        {
            MirevelDeviceModel model = NewSibir();
            DeviceBlockSibTactic block = model.Config.BlockSibTactic;
            InViewModel in1 = new InViewModel(1);
            OutViewModel out0 = new OutViewModel(0);
            in1.ApplyViewModel(model);
            out0.ApplyViewModel(model);
            // IsDirty is cleared after ApplyViewModel so that the next check shows the first edit
            // set it.
            block.IsDirty = false;

            in1.TacticItemSelected = InputTactic.Pulse.ToText();
            Assert.True(block.IsDirty);
            // An impulse count of 1500 comes back as 999 in the sent block.
            in1.ImpulseCount = "1500";
            in1.FlagInvert = true;
            out0.TacticItemSelected = OutputTactic.Remote.ToText();
            out0.DurationItemSelected = OutputDuration.Sec3.ToText();
            out0.FlagInvert = true;

            DeviceBlockSibTactic sent = Sent(block);
            Assert.Equal(InputTactic.Pulse, sent.In[1].Tactic);
            Assert.Equal(999, sent.In[1].Time);
            Assert.True(sent.In[1].Invert);
            Assert.Equal(OutputTactic.Remote, sent.Out[0].Tactic);
            // The output's Time holds the chosen duration's enum value.
            Assert.Equal((ushort)OutputDuration.Sec3, sent.Out[0].Time);
            Assert.True(sent.Out[0].Invert);

            // A tactic the list does not offer, and the same tactic again, change nothing
            block.IsDirty = false;
            // Text that is not in the list is ignored, and choosing the tactic already set leaves
            // IsDirty false.
            in1.TacticItemSelected = "нет такой";
            in1.TacticItemSelected = InputTactic.Pulse.ToText();
            Assert.False(block.IsDirty);
            Assert.Equal(InputTactic.Pulse, block.In[1].Tactic);

            // Back to a duration tactic: the duration list sets the time
            in1.TacticItemSelected = InputTactic.Guard.ToText();
            in1.DurationItemSelected = InputDuration.Ms300.ToText();
            // With a duration tactic, the duration list writes its enum value into the same Time
            // field that the impulse count used.
            Assert.Equal((ushort)InputDuration.Ms300, Sent(block).In[1].Time);
            Assert.Equal(InputDuration.Ms300.ToText(), in1.DurationItemSelected);
        }

        [Fact]
        public void GuardTelemetryAndVoiceEditsReachTheirBlocks()
        {
            MirevelDeviceModel model = NewSibir();

            // Guard
            DeviceBlockSibTactic tactic = model.Config.BlockSibTactic;
            tactic.IsDirty = false;
            DriveConfigurator.SibGuardViewModel guard = WithoutCtor<DriveConfigurator.SibGuardViewModel>(("_model", model), ("_conf", model.Config));
            guard.Guard_TimeOn = "45";
            Assert.True(tactic.IsDirty);
            // The fuel text is stored inverted: 'Нет' sets NotControlFuel true, while 'Да' for tow
            // sets Tow true. The getter gives 'Нет' back.
            guard.Guard_ControlFuel = "Нет";
            guard.Guard_Tow = "Да";
            DeviceBlockSibTactic sentTactic = Sent(tactic);
            Assert.Equal(45, sentTactic.TimeOn);
            Assert.True(sentTactic.NotControlFuel);
            Assert.True(sentTactic.Tow);
            Assert.Equal("Нет", guard.Guard_ControlFuel);

            // Telemetry: each channel edits its own filter
            DeviceBlockSibTelem telem = model.Config.BlockSibTelem;
            telem.IsDirty = false;
            // _telemType picks which filter in the block this instance edits, here the external
            // power voltage filter.
            DriveConfigurator.SibTelemViewModel power = WithoutCtor<DriveConfigurator.SibTelemViewModel>(("_model", model), ("_telemType", TelemType.ExtPowerVoltage));
            power.Filter_TimeEna = "Вкл.";
            power.Filter_TimeMax = "120";
            Assert.True(telem.IsDirty);
            DeviceBlockSibTelem sentTelem = Sent(telem);
            Assert.True(sentTelem.Filter[(int)TelemType.ExtPowerVoltage].TimeEna);
            // The maximum is parsed into a float, so 120 becomes 120f. The temperature filter was
            // not edited and stays off.
            Assert.Equal(120f, sentTelem.Filter[(int)TelemType.ExtPowerVoltage].TimeMax);
            Assert.False(sentTelem.Filter[(int)TelemType.Temperature].TimeEna);

            // Voice link (a DT block, given to this model): reserve net, phone 1
            model.Config.BlockVoice = new DeviceBlockVoice();
            // Arguments 1, 0 write to Points[1].Phones[0]. The auto-answer flag sets
            // Autoanswer_2_1 and leaves Autoanswer_1_1 at 0.
            VoiceLinkViewModel voice = new VoiceLinkViewModel(1, 0);
            voice.ApplyViewModel(model);
            voice.Val = "+70001112233";
            voice.FlagAutoAnswer = true;
            Assert.True(model.Config.BlockVoice.IsDirty);
            DeviceBlockVoice sentVoice = Sent(model.Config.BlockVoice);
            Assert.Equal("+70001112233", sentVoice.Points[1].Phones[0]);
            Assert.Equal(1, sentVoice.Autoanswer_2_1);
            Assert.Equal(0, sentVoice.Autoanswer_1_1);
        }

        [Fact]
        public void NotifyServerAddressesGoToTheMessageAndServerNameBlocks()
        {
            // What the notify tab's TCP/IP channel calls (a DT/panel block pair, given to this model)
            MirevelDeviceModel model = NewSibir();
            model.Config.BlockMi = new DeviceBlockMi();
            model.Config.BlockDns = new DeviceBlockDns();

            // A host name goes to the DNS block in lower case, while the message block's IP for
            // that point gets the fixed all-ones value. An IP address goes to the message block
            // and leaves the name empty.
            model.DnsSetAddress(1, 0, "Srv.Example.ORG");
            model.DnsSetAddress(1, 1, "127.0.0.1");
            Assert.True(model.Config.BlockMi.IsDirty);
            Assert.True(model.Config.BlockDns.IsDirty);

            DeviceBlockMi sentMi = Sent(model.Config.BlockMi);
            DeviceBlockDns sentDns = Sent(model.Config.BlockDns);
            Assert.Equal("255.255.255.255", sentMi.Points[0].Ip.Text);
            Assert.Equal("srv.example.org", sentDns.Dns[0].DnsName);
            Assert.Equal("127.0.0.1", sentMi.Points[1].Ip.Text);
            Assert.Equal("", sentDns.Dns[1].DnsName);
            // DnsGetAddress returns the name where one is set, and the IP otherwise.
            Assert.Equal("srv.example.org", model.DnsGetAddress(1, 0));
            Assert.Equal("127.0.0.1", model.DnsGetAddress(1, 1));

            // An address replacing a name clears the name
            model.DnsSetAddress(1, 0, "127.0.0.1");
            Assert.Equal("", Sent(model.Config.BlockDns).Dns[0].DnsName);
            // The IP also replaces the all-ones value in the message block.
            Assert.Equal("127.0.0.1", Sent(model.Config.BlockMi).Points[0].Ip.Text);
        }

        [Fact]
        public void KeyOwnersAndRememberedTabsSurviveTheDeviceFile()
        {
            MirevelDeviceModel model = NewSibir();
            KeysViewModel key = new KeysViewModel(4);
            key.ApplyViewModel(model);
            // The owner is stored on the model under key index 4, not on the view model.
            key.KeyOwner = "Иванов";
            Assert.Equal("Иванов", model.KeyOwners[4]);

            // What TabsControl and the tabs remember per node kind
            model.TreeStructure.StiTabName = "PART_tabSibGuard";
            model.TreeStructure.IfacesTabName = "PART_tabRazdelKeys";
            model.TreeStructure.DiagnosticsTabName = "PART_tabStiJournal";
            model.TreeStructure.StiTypeSaved = StiType.Sms;
            model.TreeStructure.SibTelemTypeSaved = TelemType.AnalogIn;

            XmlSerializer xs = new XmlSerializer(typeof(MirevelDeviceModel));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, model);
            MirevelDeviceModel loaded = (MirevelDeviceModel)xs.Deserialize(new StringReader(sw.ToString()));
            // ProcessAfterDeserialize runs on the deserialized model before anything is checked.
            loaded.ProcessAfterDeserialize();

            Assert.Equal("PART_tabSibGuard", loaded.TreeStructure.StiTabName);
            Assert.Equal("PART_tabRazdelKeys", loaded.TreeStructure.IfacesTabName);
            Assert.Equal("PART_tabStiJournal", loaded.TreeStructure.DiagnosticsTabName);
            Assert.Equal(StiType.Sms, loaded.TreeStructure.StiTypeSaved);
            Assert.Equal(TelemType.AnalogIn, loaded.TreeStructure.SibTelemTypeSaved);
            // A new view model reads the owner back from the loaded model.
            KeysViewModel loadedKey = new KeysViewModel(4);
            loadedKey.ApplyViewModel(loaded);
            Assert.Equal("Иванов", loadedKey.KeyOwner);
        }

        [Fact]
        public void InputTacticChangeFreesTelemetryAndAutoRetakeAndMarksTheirBlocks()
        {
            MirevelDeviceModel model = NewSibir();
            MirevelDeviceConfig config = model.Config;
            config.BlockIns = new DeviceBlockIns();
            config.BlockShls = new DeviceBlockShls();
            config.BlockSibTelem2Channels = new DeviceBlockSibTelem2Channels();
            config.BlockSibTelem2 = new DeviceBlockSibTelem2();
            // Input 6 starts as analog, with telemetry channel key 101 bound to it and auto re-arm
            // on.
            config.BlockIns.Ins[6].InTactic = InputTactic.Analog;
            Assert.True(config.BlockSibTelem2Channels.TelemetryChannelIndexSet(101, 6) >= 0);
            config.BlockShls.Shls[6].Auto = true;
            DriveConfigurator.In2ViewModel in6 = new DriveConfigurator.In2ViewModel(6);
            in6.ApplyViewModel(model);
            Assert.True(in6.FlagTelemetryIsEnabled);

            in6.TacticItemSelected = InputTactic.Guard.ToText();
            // The dirty flags are cleared after the tactic change and before
            // FlagTelemetryIsEnabled is read. That getter is therefore what frees the channel and
            // marks both telemetry blocks.
            config.BlockSibTelem2Channels.IsDirty = config.BlockSibTelem2.IsDirty = false;
            Assert.False(in6.FlagTelemetryIsEnabled);
            Assert.True(config.BlockSibTelem2Channels.IsDirty);
            Assert.True(config.BlockSibTelem2.IsDirty);
            // In the sent bytes the channel is no longer bound to input 6.
            Assert.True(Sent(config.BlockSibTelem2Channels).TelemetryChannelIndexGet(101, 6) < 0);

            // Auto re-arm is kept for a guard loop and cleared, once, for any other tactic
            Assert.True(in6.FlagAutoRetakeIsEnabled);
            in6.TacticItemSelected = InputTactic.Digital.ToText();
            // Reading FlagAutoRetakeIsEnabled clears Auto and marks the Shls block. A second read,
            // with Auto already off, marks nothing.
            config.BlockShls.IsDirty = false;
            Assert.False(in6.FlagAutoRetakeIsEnabled);
            Assert.True(config.BlockShls.IsDirty);
            Assert.False(Sent(config.BlockShls).Shls[6].Auto);
            config.BlockShls.IsDirty = false;
            Assert.False(in6.FlagAutoRetakeIsEnabled);
            Assert.False(config.BlockShls.IsDirty);
        }

        [Fact]
        public void SecondModemKeepsItsImeiAndImsiInItsOwnSlotAcrossTheDeviceFile()
        {
            // The second modem of a Mirag_M8_10 (whose configuration cannot be made here), given to this model
            MirevelDeviceModel model = NewSibir();
            // The model's block starts empty and gets its values through Write from another
            // block's bytes.
            model.Diag.BlockModem2 = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem2);
            MirevelDiagBlockModem modem = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem2);
            modem.Imei = "356938035643809";
            modem.Imsi1 = "250011234567890";
            Assert.True(model.Diag.BlockModem2.Write(modem.Read()));
            StiNetsViewModel second = new StiNetsViewModel(1, 0);
            second.ApplyViewModel(model);
            // The view model built with first argument 1 shows the second modem.
            Assert.Equal("356938035643809", second.Imei);
            Assert.Equal("250011234567890", second.Imsi);

            XmlSerializer xs = new XmlSerializer(typeof(MirevelDeviceModel));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, model);
            MirevelDeviceModel loaded = (MirevelDeviceModel)xs.Deserialize(new StringReader(sw.ToString()));
            loaded.ProcessAfterDeserialize();

            // The loaded model gets an empty modem block again, so the values shown below must
            // have come through the serialized model.
            loaded.Diag.BlockModem2 = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem2);
            StiNetsViewModel loadedFirst = new StiNetsViewModel(0, 0), loadedSecond = new StiNetsViewModel(1, 0);
            loadedFirst.ApplyViewModel(loaded);
            loadedSecond.ApplyViewModel(loaded);
            Assert.Equal("356938035643809", loadedSecond.Imei);
            Assert.Equal("250011234567890", loadedSecond.Imsi);
            // The first modem's view shows empty strings, so the values stayed in the second slot.
            Assert.Equal("", loadedFirst.Imei);
            Assert.Equal("", loadedFirst.Imsi);
        }
    }
}
