/*
 * Checks that configuration blocks keep their values when their bytes are read out and written
 * back, mostly through Copy, which builds a fresh block of the same type and gives it the source
 * block's Read result. Each test sets a few fields away from their defaults, copies the block and
 * compares field by field or byte by byte, often also checking an untouched neighbour stays at its
 * default. Other tests pass a whole device model with a module through XmlSerializer and check the
 * tactic block's factory settings. They also check that Write refuses a buffer one byte short and
 * leaves the block as it was, that firmware versions switch features on and off, and that setting
 * ignition on one input clears it from the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    public class BlocksSet1Tests
    {
        /// <summary>
        /// The fresh block comes from the parameterless constructor, so any field that Read leaves
        /// out or Write puts in the wrong place shows up as a mismatch in the caller's asserts.
        /// Assert.True stops the test at once if Write refuses the buffer.
        /// </summary>
        private static T Copy<T>(T block) where T : DeviceBlockBase, new()
        {
            T fresh = new T();
            Assert.True(fresh.Write(block.Read()));
            return fresh;
        }

        [Fact]
        public void ValuesSurviveReadThenWriteIntoFreshBlock()
        {
            DeviceBlockSibTactic tactic = new DeviceBlockSibTactic();
            tactic.MasterTactic = SibirMasterTactic.SibirOnly;
            tactic.Ident = IdentTyp.Switcher;
            tactic.TimeOn = 45;
            tactic.TimeOff = 300;
            tactic.NotControlFuel = true;
            tactic.ReactionKts = SibirReactionMode.Continious;
            tactic.In[1].Tactic = InputTactic.Pulse;
            tactic.In[1].Invert = true;
            tactic.In[1].Time = 999;
            tactic.Out[2].Tactic = OutputTactic.Remote;
            tactic.Out[2].Time = 600;
            DeviceBlockSibTactic t2 = Copy(tactic);
            Assert.Equal(SibirMasterTactic.SibirOnly, t2.MasterTactic);
            Assert.Equal(IdentTyp.Switcher, t2.Ident);
            Assert.Equal(45, t2.TimeOn);
            Assert.Equal(300, t2.TimeOff);
            // Tow was left at its default on the source, so the copy must also give false; a value
            // written into the wrong field would show here.
            Assert.False(t2.Tow);
            Assert.True(t2.NotControlFuel);
            Assert.Equal(SibirReactionMode.Continious, t2.ReactionKts);
            Assert.Equal(InputTactic.Pulse, t2.In[1].Tactic);
            Assert.True(t2.In[1].Invert);
            Assert.Equal(999, t2.In[1].Time);
            Assert.Equal(OutputTactic.Remote, t2.Out[2].Tactic);
            Assert.Equal(600, t2.Out[2].Time);

            DeviceBlockIns ins = new DeviceBlockIns();
            ins.Ins[9].InTactic = InputTactic.Analog;
            // 70000 is above 65535, so it only comes back if the field travels in more than 16
            // bits.
            ins.Ins[9].InFactor = 70000;
            // A negative fraction checks that the sign and the fractional part both survive the
            // bytes.
            ins.Ins[9].InValue_0 = -1.5f;
            ins.Ins[9].InValue_1 = 27.25f;
            ins.Ins[9].InRange = 1;
            ins.Ins[9].URef = 3300;
            ins.Ins[9].InTime = 500;
            DeviceBlockIn in9 = Copy(ins).Ins[9];
            Assert.Equal(InputTactic.Analog, in9.InTactic);
            Assert.Equal(70000u, in9.InFactor);
            Assert.Equal(-1.5f, in9.InValue_0);
            Assert.Equal(27.25f, in9.InValue_1);
            Assert.Equal(1, in9.InRange);
            Assert.Equal(3300, in9.URef);
            Assert.Equal(500, in9.InTime);

            DeviceBlockShls shls = new DeviceBlockShls();
            shls.Index = 8;
            shls.TimeEntry = 30;
            shls.Shls[3].Pause = true;
            shls.Shls[3].IsMark_Gas = true;
            DeviceBlockShls s2 = Copy(shls);
            Assert.Equal(8, s2.Index);
            Assert.Equal(30, s2.TimeEntry);
            Assert.True(s2.Shls[3].Pause && s2.Shls[3].IsMark_Gas);
            // The other flags of element 3 and the Pause flag of element 2 were never set, so all
            // must stay false; this catches a bit written into the wrong flag or the wrong
            // element.
            Assert.False(s2.Shls[3].Auto || s2.Shls[3].IsMark_Kts || s2.Shls[2].Pause);

            DeviceBlockMi mi = new DeviceBlockMi();
            mi.Points[1].Ip.Text = "10.20.30.40";
            mi.Isp[0].Provider = "Operator";
            DeviceBlockMi m2 = Copy(mi);
            Assert.Equal("10.20.30.40", m2.Points[1].Ip.Text);
            // Points[0] was never given an address, and the copy is expected to show it as the
            // text 0.0.0.0.
            Assert.Equal("0.0.0.0", m2.Points[0].Ip.Text);
            Assert.Equal("Operator", m2.Isp[0].Provider);

            DeviceBlockDns dns = new DeviceBlockDns();
            dns.Dns[5].DnsName = new string('a', 63);
            // A name of 63 characters must come back whole, with nothing cut from its end.
            Assert.Equal(new string('a', 63), Copy(dns).Dns[5].DnsName);

            DeviceBlockRs485 rs = new DeviceBlockRs485();
            rs.Devices[31].Adr = 7;
            rs.Devices[31].Razdel = 3;
            rs.Devices[31].Master = 1;
            rs.Devices[31].Code = MirevelDeviceTyp.LiviSmartHub;
            DeviceBlockRs485Device d31 = Copy(rs).Devices[31];
            // Putting the four fields in object arrays checks all of them in one assert.
            Assert.Equal(new object[] { (byte)7, (byte)3, (byte)1, MirevelDeviceTyp.LiviSmartHub },
                new object[] { d31.Adr, d31.Razdel, d31.Master, d31.Code });

            DeviceBlockDallas dallas = new DeviceBlockDallas();
            dallas.Roms[7].Value64 = 0x28FF0123456789ABUL;
            // Each of the eight bytes of this value differs from the others, so a reversed or
            // shifted byte order would give a different number.
            Assert.Equal(0x28FF0123456789ABUL, Copy(dallas).Roms[7].Value64);

            DeviceBlockOutputs outs = new DeviceBlockOutputs();
            outs.Outputs[1].Tactic = OutputTactic.SibirMode;
            // With the SibirMode tactic the test stores an OutputRegime value in DelaySec, and the
            // copy must carry that number unchanged.
            outs.Outputs[1].DelaySec = (uint)OutputRegime.Pulse_05_05;
            outs.Outputs[1].Invert = 1;
            outs.Outputs[1].ReactionBtn = OutputReaction.Imitate;
            outs.Outputs[0].DelaySec = 30;
            DeviceBlockOutputs o2 = Copy(outs);
            Assert.Equal(OutputTactic.SibirMode, o2.Outputs[1].Tactic);
            Assert.Equal((uint)OutputRegime.Pulse_05_05, o2.Outputs[1].DelaySec);
            Assert.Equal(1, o2.Outputs[1].Invert);
            Assert.Equal(OutputReaction.Imitate, o2.Outputs[1].ReactionBtn);
            // Outputs[0] holds a plain delay of 30, a separate check that the first element is not
            // overwritten by the second.
            Assert.Equal(30u, o2.Outputs[0].DelaySec);

            DeviceBlockRcd rcd = new DeviceBlockRcd();
            rcd.Ident = IdentTyp.Keyboard;
            rcd.SlaveMode = (byte)SibirMasterTactic2.United;
            // 65535 is the largest value 16 unsigned bits can hold, so this checks the top of the
            // range comes back without wrapping.
            rcd.TimeOn = 65535;
            rcd.ServiceCode = "123456";
            DeviceBlockRcd r2 = Copy(rcd);
            Assert.Equal(IdentTyp.Keyboard, r2.Ident);
            // SlaveMode was set from SibirMasterTactic2.United, and the copy is expected to give
            // 1, the number that value casts to.
            Assert.Equal(1, r2.SlaveMode);
            Assert.Equal(65535, r2.TimeOn);
            Assert.Equal("123456", r2.ServiceCode);
        }

        [Fact]
        public void SmsNumbersAndModuleServersSurviveBytesAndDeviceFile()
        {
            // The types with an SMS block also hold the outputs block, which cannot be built here:
            // the SMS block is put on a Sibir, whose module holds the module's message block.
            MirevelDeviceModel model = new MirevelDeviceModel(MirevelDeviceTyp.Sibir_100, 7002);
            MirevelDeviceModel module = model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Wismo218, 129);
            model.Config.BlockSms = new DeviceBlockSms();
            model.Config.BlockSms.Phones[3] = "+79001234567";
            DeviceBlockMiMars mars = module.Config.BlockMiMars;
            mars.Points[1].Ip.Text = "10.20.30.40";
            mars.Provider = "Оператор 2";
            // A reserved byte is set as well, so the byte comparisons below show that reserved
            // bytes travel through Write and through XML.
            mars.Reserved[23] = 0x5A;

            Assert.Equal("+79001234567", Copy(model.Config.BlockSms).Phones[3]);
            // Comparing the two byte arrays checks every byte of the message block at once, not
            // only the fields named above.
            Assert.Equal(mars.Read(), Copy(mars).Read());

            XmlSerializer xs = new XmlSerializer(typeof(MirevelDeviceModel));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, model);
            MirevelDeviceModel loaded = (MirevelDeviceModel)xs.Deserialize(new StringReader(sw.ToString()));
            // The test calls ProcessAfterDeserialize before it uses the loaded model; the asserts
            // below depend on the model after that step.
            loaded.ProcessAfterDeserialize();
            // Phones set on no slot must come back as empty strings, not null, and array equality
            // also requires exactly four entries.
            Assert.Equal(new[] { "", "", "", "+79001234567" }, loaded.Config.BlockSms.Phones);
            // The module is found again by the same address, 129, it was added under.
            DeviceBlockMiMars marsLoaded = loaded.GetModelByModule(129).Config.BlockMiMars;
            Assert.Equal("10.20.30.40", marsLoaded.Points[1].Ip.Text);
            Assert.Equal("Оператор 2", marsLoaded.Provider);
            Assert.Equal(mars.Read(), marsLoaded.Read());
        }

        [Fact]
        public void SibTacticFactoryGivesGuardWithStockAlarmAndSerializesToXml()
        {
            DeviceBlockSibTactic block = new DeviceBlockSibTactic();
            block.Factory();

            Assert.Equal(SibirMasterTactic.StuffOnly, block.MasterTactic);
            Assert.Equal(IdentTyp.None, block.Ident);
            Assert.Equal(new[] { InputTactic.StaffMode, InputTactic.Guard, InputTactic.PressButton, InputTactic.Ignition },
                Array.ConvertAll(block.In, i => i.Tactic));
            Assert.Equal(new ushort[] { 100, 500, 10, 100 }, Array.ConvertAll(block.In, i => i.Time));
            Assert.Equal(new[] { OutputTactic.SibirIgnition, OutputTactic.SibirPump, OutputTactic.SibirMode },
                Array.ConvertAll(block.Out, o => o.Tactic));
            // Every factory time is one of the durations the tactic tab offers
            foreach (DeviceBlockSibTacticIn item in block.In)
                Assert.True(Enum.IsDefined(typeof(InputDuration), item.Time));
            foreach (DeviceBlockSibTacticOut item in block.Out)
                Assert.True(Enum.IsDefined(typeof(OutputDuration), item.Time));
            // Even the factory block must give exactly TOTAL_SIZE bytes.
            Assert.Equal(DeviceBlockSibTactic.TOTAL_SIZE, block.Read().Length);

            XmlSerializer xs = new XmlSerializer(typeof(DeviceBlockSibTactic));
            StringWriter sw = new StringWriter();
            // One output is changed after Factory so that the XML trip carries a value that is not
            // a factory default.
            block.Out[1].Invert = true;
            xs.Serialize(sw, block);
            DeviceBlockSibTactic back = (DeviceBlockSibTactic)xs.Deserialize(new StringReader(sw.ToString()));
            // Comparing the Read bytes of both blocks checks every field the block sends, without
            // listing them one by one.
            Assert.Equal(block.Read(), back.Read());
        }

        /// <summary>
        /// Pairs each new block with the byte count its Read is expected to give; for
        /// DeviceBlockEgts that count is DATA_SIZE, not TOTAL_SIZE.
        /// </summary>
        public static IEnumerable<object[]> BlocksWithSize()
        {
            yield return new object[] { new DeviceBlockSti(), DeviceBlockSti.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockShls(), DeviceBlockShls.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockOutputs(), DeviceBlockOutputs.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockRcd(), DeviceBlockRcd.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockIns(), DeviceBlockIns.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockMi(), DeviceBlockMi.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockMiMars(), DeviceBlockMiMars.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockDallas(), DeviceBlockDallas.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockTamper(), DeviceBlockTamper.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockRs485(), DeviceBlockRs485.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockDns(), DeviceBlockDns.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockSms(), DeviceBlockSms.TOTAL_SIZE };
            yield return new object[] { new DeviceBlockEgts(), DeviceBlockEgts.DATA_SIZE };
            yield return new object[] { new DeviceBlockSibTactic(), DeviceBlockSibTactic.TOTAL_SIZE };
        }

        [Theory]
        [MemberData(nameof(BlocksWithSize))]
        public void ShortBufferIsRefusedAndFullOneAccepted(DeviceBlockBase block, int size)
        {
            // For a size of 10, Read must give 10 bytes, Write must refuse 9 and accept 10.
            Assert.Equal(size, block.Read().Length);
            Assert.False(block.Write(new byte[size - 1]));
            Assert.True(block.Write(new byte[size]));
        }

        [Fact]
        public void ShortBufferLeavesBlockUnchanged()
        {
            DeviceBlockRs485 block = new DeviceBlockRs485();
            block.Devices[0].Adr = 5;
            // The buffer is one byte short, and its first byte, 9, differs from the set address 5,
            // so any partial write before the refusal would show in the assert below.
            byte[] other = new byte[DeviceBlockRs485.TOTAL_SIZE - 1];
            other[0] = 9;
            Assert.False(block.Write(other));
            Assert.Equal(5, block.Devices[0].Adr);
        }

        [Fact]
        public void FirmwareVersionDecidesDnsBlockAndOptionalFields()
        {
            DeviceBlockDns dns = new DeviceBlockDns();
            DeviceBlockIns ins = new DeviceBlockIns();
            DeviceBlockSibTactic tactic = new DeviceBlockSibTactic();
            // No version given yet: the device counts as having new firmware
            Assert.True(dns.IsSupportedByFirmware && ins.IsURefSupported && tactic.IsReactionShlKtsSupported);

            // Reading the first three arguments as a version: DNS fails at 1.7.99 and passes at
            // 1.8.0 below, so its threshold lies above 1.7.99 and no higher than 1.8.0; URef fails
            // at 1.8.5 and passes at 1.9.0.
            dns.SetVerDevice(1, 7, 99, 0, 0);
            ins.SetVerDevice(1, 8, 5, 0, 0);
            tactic.SetVerDevice(1, 7, 0, 0, 0);
            Assert.False(dns.IsSupportedByFirmware);
            Assert.False(ins.IsURefSupported);
            Assert.False(tactic.IsReactionShlKtsSupported);
            // At 1.7.0 the tactic block has no ReactionShlKts support, yet pulse inputs still
            // count as supported, so the two features have different thresholds.
            Assert.True(tactic.IsPulseInSupported);

            dns.SetVerDevice(1, 8, 0, 0, 0);
            ins.SetVerDevice(1, 9, 0, 0, 0);
            Assert.True(dns.IsSupportedByFirmware);
            Assert.True(ins.IsURefSupported);
        }

        [Fact]
        public void SetTacticIgnitionKeepsIgnitionOnOneInputOnly()
        {
            DeviceBlockIns ins = new DeviceBlockIns();
            ins.Ins[0].InTactic = InputTactic.Ignition;
            ins.Ins[2].InTactic = InputTactic.Guard;
            ins.Ins[4].InTactic = InputTactic.Ignition;

            // Input 4 keeps ignition, input 0 loses it and goes to None, input 2 keeps Guard, and
            // the block is marked dirty because a value changed.
            ins.SetTacticIgnition(4);

            Assert.Equal(InputTactic.None, ins.Ins[0].InTactic);
            Assert.Equal(InputTactic.Guard, ins.Ins[2].InTactic);
            Assert.Equal(InputTactic.Ignition, ins.Ins[4].InTactic);
            Assert.True(ins.IsDirty);
        }
    }
}
