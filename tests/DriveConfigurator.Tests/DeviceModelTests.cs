/*
 * Exercises the device model and its manager without their windows: a device is saved to its XML
 * file and loaded back, a configuration is read over TCP from a PanelStandIn and written back
 * after edits, a saved template is looked up by device type and kind, and devices are searched by
 * serial and key text. NewManager, NewDevice and SaveDeviceFile build the setup by hand, and tests
 * that touch files first point the static Program.DirName at a fresh folder. The xUnit collection
 * keeps these tests from running alongside other classes in it that set the same static.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DeviceStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Device model and manager below the windows (Sibir_100: configurations with an Outputs
    /// block cannot be made here). Methods whose body names a WPF type cannot be JIT-compiled on
    /// .NET 10 here, even when their message box is not reached: MirevelDeviceManager's
    /// constructor (it stores null into its task window fields), Add and LoadAll,
    /// MirevelDeviceModel.Save, ApplyTemplate and KeyTextSet, MirevelTemplatesManager.Save. The
    /// tests do what those do around their message boxes.
    /// </summary>
    [Collection("Program")]
    public class DeviceModelTests
    {
        private const MirevelDeviceTyp TYP = MirevelDeviceTyp.Sibir_100;
        // ROM with a right CRC (Dallas application note)
        private const string KEY = "A200000001B81C02";

        // The manager without its constructor (see above), with the collections that it makes
        internal static MirevelDeviceManager NewManager()
        {
            // The constructor never runs, so every field starts at its default; each collection a
            // tested member reads has to be assigned here.
            MirevelDeviceManager mgr = (MirevelDeviceManager)RuntimeHelpers.GetUninitializedObject(typeof(MirevelDeviceManager));
            mgr.Models = new SortableObservableCollection<MirevelDeviceModel>();
            // Private fields are found by name; a renamed field would make GetField return null
            // and SetValue throw.
            foreach (string name in new[] { "_modelsHasTasks", "_modelsMultiSti" })
                typeof(MirevelDeviceManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mgr, new ObservableCollection<MirevelDeviceModel>());
            foreach (string name in new[] { "_connectNotInListPcn", "_connectNotInListUsb" })
                typeof(MirevelDeviceManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mgr, new ObservableCollection<MirevelDeviceNotInList>());
            return mgr;
        }

        // A new device as MirevelDeviceManager.Add makes it (without its modules)
        internal static MirevelDeviceModel NewDevice(uint serial)
        {
            // The constructor alone gives the Config and task list that the tests read and change.
            MirevelDeviceModel model = new MirevelDeviceModel(TYP, serial);
            model.TreeStructure = new DeviceTreeStructure();
            model.ReleGroup = new DeviceReleGroup();
            return model;
        }

        // The device file as MirevelDeviceModel.Save writes it
        internal static void SaveDeviceFile(MirevelDeviceModel model)
        {
            // Program.DirName must be set before this call, since the devices folder is made under
            // it.
            Directory.CreateDirectory(Program.DirName + "\\devices");
            Assert.True(Xmler.SaveSerialize(model.GetDeviceFileName(), model));
        }

        [Fact]
        public void DeviceFileKeepsSettingsAndTasksAndIsDeletedWithTheDevice()
        {
            // A fresh folder per test, so no other test's device file can be loaded or deleted
            // here.
            Program.DirName = TestDirs.Make();
            MirevelDeviceManager mgr = NewManager();
            MirevelDeviceModel model = NewDevice(1001);
            // Modules 129 and 130 are added in this order; the load checks that their order and
            // types come back.
            model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Unknown, 129);
            model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Wismo218, 130);
            model.ObjName = "Склад";
            // KeyTextGet(3) after the load must give back the text the key was made from.
            model.Config.BlockKeysMars.Keys[3].Buffer = DallasRomId.TextToKey(KEY, 0);
            // After the load, enabled, status and error are kept, but active state 2 comes back as
            // NotActive.
            MirevelDeviceTask task = model.GetTaskOrderedByType(TaskType.BaseAllRead);
            task.TaskIsEnabled = true;
            task.TaskActiveState = 2;
            task.TaskStatus = "Ошибка связи";
            task.TaskError = -4;
            mgr.Models.Add(model);
            // Device 1002 has no file and no enabled task; it shows that Delete and Search act
            // only on the serial asked for.
            mgr.Models.Add(NewDevice(1002));
            SaveDeviceFile(model);

            // What LoadAll does with each file
            MirevelDeviceModel loaded = (MirevelDeviceModel)Xmler.LoadSerialize(model.GetDeviceFileName(), typeof(MirevelDeviceModel));
            Assert.NotNull(loaded);
            // Run first, as LoadAll does for each file; DeviceSti and Diag are checked only after
            // it.
            loaded.ProcessAfterDeserialize();
            Assert.Equal("Склад", loaded.ObjName);
            Assert.Equal(KEY, loaded.KeyTextGet(3));
            Assert.Equal(new[] { 129, 130 }, loaded.Devices.Select(d => d.Addr));
            Assert.Equal(MirevelDeviceTyp.Sibir_Term_Wismo218, loaded.Devices[1].Typ);
            Assert.Same(loaded, loaded.Devices[1].DeviceSti);
            Assert.NotNull(loaded.Diag);
            // Sibir has no journal tasks: firmware, write, read, version
            Assert.Equal(new[] { TaskType.FirmwareUpdate, TaskType.BaseAllWrite, TaskType.BaseAllRead, TaskType.BaseVerRead },
                loaded.TaskCollOrdered.Select(t => t.TaskTyp));
            MirevelDeviceTask taskLoaded = loaded.GetTaskOrderedByType(TaskType.BaseAllRead);
            // Index 2 is the zero-based place of BaseAllRead in the order above; the task text
            // numbers it 3.
            Assert.Equal(2, taskLoaded.TaskIndex);
            Assert.True(taskLoaded.TaskIsEnabled);
            Assert.Equal("Ошибка связи", taskLoaded.TaskStatus);
            Assert.Equal(-4, taskLoaded.TaskError);
            Assert.Equal(MirevelDeviceTaskActiveState.NotActive, taskLoaded.TaskActiveState);
            Assert.Equal(" Задачи: 3-ошибка ", loaded.TasksTextGet());

            // With 1001's one enabled task in error and 1002 adding nothing, the counts are 1, 1,
            // 0, 1. The later call gives 0 controllers though the variable held 1, so the method
            // sets the counts rather than adding to them.
            int controllers = 0, tasks = 0, done = 0, errors = 0;
            mgr.DoTasksState(ref controllers, ref tasks, ref done, ref errors);
            Assert.Equal(new[] { 1, 1, 0, 1 }, new[] { controllers, tasks, done, errors });

            // Delete removes the file, marks the model deleted and drops it from Models; repeating
            // it returns false.
            Assert.True(mgr.Delete(1001));
            Assert.False(File.Exists(model.GetDeviceFileName()));
            Assert.True(model.IsDeviceDeleted);
            Assert.Null(mgr.Search(1001));
            Assert.NotNull(mgr.Search(1002));
            Assert.False(mgr.Delete(1001));
            mgr.DoTasksState(ref controllers, ref tasks, ref done, ref errors);
            Assert.Equal(0, controllers);
        }

        [Fact]
        public void ConfigurationIsReadFromPanelAndEditedOneWrittenBack()
        {
            const uint SERIAL = 2002;
            // The version block carries type and serial so that connect and the version read match
            // the model; the calibration point and key cell 7 are values to spot after the read.
            MirevelDeviceConfig onPanel = new MirevelDeviceConfig(TYP);
            onPanel.BlockVersion.DeviceTyp = TYP;
            onPanel.BlockVersion.Hi = 2;
            onPanel.BlockVersion.Lo = 1;
            onPanel.BlockVersion.Serial = SERIAL;
            onPanel.BlockSibCalib_0_1.CommonBlock.PointsCount = 5;
            onPanel.BlockSibCalib_0_1.CommonBlock.Pair[4].PointIn = 1.5f;
            onPanel.BlockKeysMars.Keys[7].Buffer = DallasRomId.TextToKey(KEY, 0);

            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PanelStandIn.FACTORY_LINK_PASS))
            {
                // Read gives a block's bytes and Write parses bytes into it; address 0 is the
                // panel itself.
                foreach (DeviceBlockBase block in onPanel.Blocks)
                    panel.SetBlock(0, block.Typ, block.Read());
                int port = panel.StartTcp(0);

                MirevelDeviceManager mgr = NewManager();
                MirevelDeviceModel model = NewDevice(SERIAL);
                mgr.Models.Add(model);
                // Applies the connection settings to the manager's models, here the one just
                // added; only the type text, address and port are given.
                mgr.UpdateConnectTyp(DeviceConnectTyp.Tcp.ToText(), "", "", "", "", "", "127.0.0.1", port.ToString(), "", "");
                Assert.Equal(DeviceConnectTyp.Tcp, model.ConnectTyp);

                // As WindowWriteReadBase reads: the version first, then each readable block
                MirevelDeviceConnect device = model.GetDeviceConnect(null);
                Assert.NotNull(device);
                Assert.True(device.Connect(model.Typ, model.Serial, null), device.LastError.Message);
                // A ref argument must be a variable of the parameter's exact type, hence the
                // DeviceBlockBase locals; ReadConfig fills the block in place, so the model's own
                // version block gets Hi 2.
                DeviceBlockBase version = model.Config.BlockVersion;
                Assert.True(device.ReadConfig(model.Addr, ref version, -1), device.LastError.Message);
                DeviceBlockVersion ver = (DeviceBlockVersion)version;
                Assert.Equal(model.Typ, ver.DeviceTyp);
                Assert.Equal(2, model.Config.BlockVersion.Hi);
                // Blocks learn the panel's firmware version first, so IsSupportedByFirmware below
                // is judged against it.
                foreach (DeviceBlockBase block in model.Config.Blocks)
                    block.SetVerDevice(ver.Hi, ver.Lo, ver.Lit, ver.HwRev, ver.SwRev);
                // The version is skipped as already read, along with blocks the firmware lacks and
                // blocks that have no read command.
                foreach (DeviceBlockBase block in model.Config.Blocks.Where(b => b.Typ != DeviceBlockBaseTyp.Version && b.IsSupportedByFirmware && b.CmdRead != DeviceCmd.Unknown))
                {
                    DeviceBlockBase read = block;
                    Assert.True(device.ReadConfig(model.Addr, ref read, -1), block.Desc + ": " + device.LastError.Message);
                }
                Assert.Equal(5, model.Config.BlockSibCalib_0_1.CommonBlock.PointsCount);
                Assert.Equal(1.5f, model.Config.BlockSibCalib_0_1.CommonBlock.Pair[4].PointIn);
                Assert.Equal(KEY, model.KeyTextGet(7));

                // Edited and written back block by block
                model.Config.BlockSibCalib_0_1.CommonBlock.Pair[4].PointReal = 42f;
                model.Config.BlockKeysMars.Keys[7].Buffer = new byte[8];
                // Every supported writable block is written, not only the two edited ones.
                foreach (DeviceBlockBase block in model.Config.Blocks.Where(b => b.IsSupportedByFirmware && b.CmdWrite != DeviceCmd.Unknown))
                    Assert.True(device.WriteConfig(model.Addr, block, -1), block.Desc + ": " + device.LastError.Message);
                device.Disconnect(false);

                // The panel's bytes must equal the model's; decoding them into a fresh block then
                // shows the 42 at field level.
                Assert.Equal(model.Config.BlockSibCalib_0_1.Read(), panel.GetBlock(0, DeviceBlockBaseTyp.SibCalib_0_1));
                Assert.Equal(model.Config.BlockKeysMars.Read(), panel.GetBlock(0, DeviceBlockBaseTyp.KeysMars));
                DeviceBlockBase check = new DeviceBlockSibCalib_0_1();
                Assert.True(check.Write(panel.GetBlock(0, DeviceBlockBaseTyp.SibCalib_0_1)));
                Assert.Equal(42f, ((DeviceBlockSibCalib_0_1)check).CommonBlock.Pair[4].PointReal);
            }
        }

        [Fact]
        public void TemplateSavedFromDeviceIsFoundForItsTypeAndKind()
        {
            Program.DirName = TestDirs.Make();
            MirevelDeviceModel source = NewDevice(3001);
            source.Config.BlockSibCalib_2_0.CommonBlock.Pair[1].PointReal = 7.5f;
            // As WindowTemplates saves: the name and kind on the model, the file in the folder
            // of the device type and kind
            source.TemplateName = "Цистерна";
            source.TemplateTyp = DeviceTreeItemTyp.Sti;
            // The folder is templates, then the type's description, then sti for the Sti kind; the
            // manager for that type and kind reads it.
            string folder = Program.DirName + "\\templates\\" + MirevelDevices.GetDesc(TYP) + "\\sti";
            Directory.CreateDirectory(folder);
            Assert.True(Xmler.SaveSerialize(Path.Combine(folder, source.TemplateName + ".xml"), source));

            MirevelTemplatesManager templates = new MirevelTemplatesManager(TYP, DeviceTreeItemTyp.Sti);
            MirevelDeviceModel template = templates.Search("Цистерна");
            Assert.NotNull(template);
            // Search is case-sensitive: the same name with a lowercase first letter is not found.
            Assert.Null(templates.Search("цистерна"));
            Assert.Equal(DeviceTreeItemTyp.Sti, template.TemplateTyp);
            Assert.Equal(7.5f, template.Config.BlockSibCalib_2_0.CommonBlock.Pair[1].PointReal);
            // Every block is marked to be written after the template is applied
            Assert.All(template.Config.Blocks, b => Assert.True(b.IsDirty));
            // Another kind or another device type reads another folder and finds nothing.
            Assert.Empty(new MirevelTemplatesManager(TYP, DeviceTreeItemTyp.Module).Models);
            Assert.Empty(new MirevelTemplatesManager(MirevelDeviceTyp.Sibir_Term_Wismo218, DeviceTreeItemTyp.Sti).Models);
        }

        [Fact]
        public void DeviceIsFoundBySerialAndKeyInAnyConfiguration()
        {
            MirevelDeviceManager mgr = NewManager();
            // Serials 3120, 1200 and 1234 all contain 12, yet Search(1200) returns the 1200 model
            // and Search(12) returns null, so the whole serial must match.
            foreach (uint serial in new uint[] { 3120, 1200, 1234 })
                mgr.Models.Add(NewDevice(serial));
            MirevelDeviceModel owner = mgr.Search(1200);
            Assert.Equal(1200u, owner.Serial);
            Assert.Null(mgr.Search(12));

            owner.Config.BlockKeysMars.Keys[5].Buffer = DallasRomId.TextToKey(KEY, 0);
            owner.KeyOwners[5] = "Иванов";
            // Every key cell up to GetKeysCount for the model's type is checked for the fragment
            // with case ignored, so lowercase b81c matches the key text.
            var found = mgr.Models.SelectMany(m => Enumerable.Range(0, MirevelDeviceModelConst.GetKeysCount(m.Typ))
                .Where(i => m.KeyTextGet(i).IndexOf("b81c", StringComparison.InvariantCultureIgnoreCase) > -1)
                .Select(i => new { m.Serial, Index = i, Owner = m.KeyOwners[i] })).ToList();
            Assert.Single(found);
            Assert.Equal(1200u, found[0].Serial);
            Assert.Equal(5, found[0].Index);
            Assert.Equal("Иванов", found[0].Owner);
            // Empty key cells give no text, so the search skips them
            Assert.Equal("", owner.KeyTextGet(4));
        }
    }
}
