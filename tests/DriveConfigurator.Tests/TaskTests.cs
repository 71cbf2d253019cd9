using System.Linq;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Device tasks below the tasks tab and the task windows (Sibir_100: firmware, write, read,
    /// version). TaskViewModel builds WPF controls and DoTasksTick's task steps open the task
    /// windows, so the tests do what the view model's TaskFlag does and stop DoTasksTick before a
    /// task step.
    /// </summary>
    [Collection("Program")]
    public class TaskTests
    {
        // What TaskViewModel.TaskFlag does with the row's task: check adds, uncheck deletes
        private static void SetFlag(MirevelDeviceModel model, TaskType typ, bool value)
        {
            MirevelDeviceTask task = model.GetTaskOrderedByType(typ);
            if (task.TaskIsEnabled != value)
            {
                task.TaskIsEnabled = value;
                if (!value)
                {
                    task.TaskError = 0;
                }
                else
                {
                    task.TaskStatus = "";
                    task.TaskTimestamp = "";
                }
            }
        }

        // Save as MirevelDeviceModel.Save, load as MirevelDeviceManager.LoadAll
        private static MirevelDeviceModel Reload(MirevelDeviceModel model)
        {
            DeviceModelTests.SaveDeviceFile(model);
            MirevelDeviceModel loaded = (MirevelDeviceModel)Xmler.LoadSerialize(model.GetDeviceFileName(), typeof(MirevelDeviceModel));
            Assert.NotNull(loaded);
            loaded.ProcessAfterDeserialize();
            return loaded;
        }

        private static int[] State(MirevelDeviceManager mgr)
        {
            int controllers = 0, tasks = 0, done = 0, errors = 0;
            mgr.DoTasksState(ref controllers, ref tasks, ref done, ref errors);
            return new[] { controllers, tasks, done, errors };
        }

        [Fact]
        public void TaskCheckedInTabIsInOrderedListAndKeptInDeviceFile()
        {
            Program.DirName = TestDirs.Make();
            MirevelDeviceModel model = DeviceModelTests.NewDevice(3001);
            // The tab shows one row per ordered task; Sibir has no journal rows
            Assert.Null(model.GetTaskOrderedByType(TaskType.ClearJWork));
            SetFlag(model, TaskType.FirmwareUpdate, true);
            model.GetTaskOrderedByType(TaskType.FirmwareUpdate).TaskParam1 = "/tmp/fw.sbin";
            SetFlag(model, TaskType.BaseVerRead, true);
            Assert.Same(model.GetTaskByType(TaskType.BaseVerRead), model.TaskCollOrdered[3]);
            Assert.Equal(" Задачи: 1,4-в очереди ", model.TasksTextGet());

            MirevelDeviceModel loaded = Reload(model);
            Assert.Equal(8, loaded.TaskColl.Count);
            Assert.Equal(new[] { true, false, false, true }, loaded.TaskCollOrdered.Select(t => t.TaskIsEnabled));
            Assert.Equal(new[] { 0, 1, 2, 3 }, loaded.TaskCollOrdered.Select(t => t.TaskIndex));
            Assert.Equal("/tmp/fw.sbin", loaded.GetTaskOrderedByType(TaskType.FirmwareUpdate).TaskParam1);

            // Unchecking deletes the task from the queue and the file
            SetFlag(loaded, TaskType.FirmwareUpdate, false);
            SetFlag(loaded, TaskType.BaseVerRead, false);
            Assert.Equal("", Reload(loaded).TasksTextGet());
        }

        [Fact]
        public void ModelsWithTasksFollowChecksAndDeletes()
        {
            Program.DirName = TestDirs.Make();
            MirevelDeviceManager mgr = DeviceModelTests.NewManager();
            MirevelDeviceModel first = DeviceModelTests.NewDevice(3101);
            MirevelDeviceModel second = DeviceModelTests.NewDevice(3102);
            mgr.Models.Add(first);
            mgr.Models.Add(second);
            Assert.Equal(new[] { 0, 0, 0, 0 }, State(mgr));

            SetFlag(first, TaskType.BaseAllRead, true);
            Assert.Equal(new[] { 1, 1, 0, 0 }, State(mgr));
            SetFlag(second, TaskType.FirmwareUpdate, true);
            SetFlag(second, TaskType.BaseAllWrite, true);
            Assert.Equal(new[] { 2, 3, 0, 0 }, State(mgr));

            SetFlag(first, TaskType.BaseAllRead, false);
            Assert.Equal(new[] { 1, 2, 0, 0 }, State(mgr));
            Assert.True(mgr.Delete(3102));
            Assert.Equal(new[] { 0, 0, 0, 0 }, State(mgr));
        }

        [Fact]
        public void FinishedAndFailedTasksShowInTreeTextCountsAndFile()
        {
            Program.DirName = TestDirs.Make();
            MirevelDeviceManager mgr = DeviceModelTests.NewManager();
            MirevelDeviceModel model = DeviceModelTests.NewDevice(3201);
            mgr.Models.Add(model);
            foreach (MirevelDeviceTask task in model.TaskCollOrdered)
                SetFlag(model, task.TaskTyp, true);

            // As DoTasksTickFirmwareUpd leaves a task without a firmware file
            MirevelDeviceTask failed = model.GetTaskOrderedByType(TaskType.FirmwareUpdate);
            failed.TaskStatus = "Не указан путь файла ПО";
            failed.TaskActiveState = MirevelDeviceTaskActiveState.NotActive;
            failed.TaskTimestamp = Time.NowToStr(TimeStampFormat.DateTime);
            failed.TaskError = -5;
            // As DoTasksTickWriteReadBase leaves a finished write
            MirevelDeviceTask done = model.GetTaskOrderedByType(TaskType.BaseAllWrite);
            done.TaskStatus = "ОК";
            done.TaskActiveState = MirevelDeviceTaskActiveState.NotActive;
            done.TaskTimestamp = failed.TaskTimestamp;
            done.TaskError = 1;
            // A read under way
            model.GetTaskOrderedByType(TaskType.BaseAllRead).TaskActiveState = 2;

            Assert.Equal(" Задачи: 2-ОК 1-ошибка 4-в очереди 3-выполняется ", model.TasksTextGet());
            Assert.Equal(new[] { 1, 4, 1, 1 }, State(mgr));

            // The file keeps results; a task under way when saved is queued again
            MirevelDeviceModel loaded = Reload(model);
            Assert.Equal(" Задачи: 2-ОК 1-ошибка 3,4-в очереди ", loaded.TasksTextGet());
            MirevelDeviceTask failedLoaded = loaded.GetTaskOrderedByType(TaskType.FirmwareUpdate);
            Assert.Equal(-5, failedLoaded.TaskError);
            Assert.Equal("Не указан путь файла ПО", failedLoaded.TaskStatus);
            Assert.Equal(failed.TaskTimestamp, failedLoaded.TaskTimestamp);
            Assert.Equal(MirevelDeviceTaskActiveState.NotActive, loaded.GetTaskOrderedByType(TaskType.BaseAllRead).TaskActiveState);

            // Finished tasks are not run again: the tick releases the device and leaves them
            foreach (MirevelDeviceTask task in model.TaskCollOrdered)
            {
                task.TaskActiveState = MirevelDeviceTaskActiveState.NotActive;
                task.TaskError = 1;
            }
            State(mgr);
            Assert.Null(mgr.DoTasksTick());
            Assert.Null(mgr.DoTasksTick());
            Assert.All(model.TaskCollOrdered, t => Assert.Equal(MirevelDeviceTaskActiveState.NotActive, t.TaskActiveState));
            Assert.Equal(new[] { 1, 4, 4, 0 }, State(mgr));

            // Unchecking and checking again in the tab queues a finished task anew
            SetFlag(model, TaskType.BaseAllWrite, false);
            SetFlag(model, TaskType.BaseAllWrite, true);
            Assert.Equal("", done.TaskStatus);
            Assert.Equal("", done.TaskTimestamp);
            Assert.Equal(" Задачи: 1,3,4-ОК 2-в очереди ", model.TasksTextGet());
        }
    }
}
