using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Задача устройства, выполняемая менеджером по очереди (MirevelDeviceManager.DoTasksTick).
    /// Ячейка задачи в модели постоянна: TaskTyp равен номеру ячейки. Сохраняется в файле
    /// устройства вместе с результатом последнего выполнения.
    /// </summary>
    public class MirevelDeviceTask
    {
        private TaskType _taskTyp;
        private bool _taskIsEnabled;
        private string _taskParam1;
        private string _taskStatus;
        private string _taskTimestamp;
        private int _taskError;
        private int _taskActiveState;
        private int _taskIndex;

        public TaskType TaskTyp
        {
            get { return _taskTyp; }
            set { _taskTyp = value; }
        }

        // Задача поставлена в очередь
        public bool TaskIsEnabled
        {
            get { return _taskIsEnabled; }
            set { _taskIsEnabled = value; }
        }

        // Параметр задачи: для записи ПО - путь файла ПО
        public string TaskParam1
        {
            get { return _taskParam1; }
            set { _taskParam1 = value; }
        }

        // Текст результата или хода выполнения
        public string TaskStatus
        {
            get { return _taskStatus; }
            set { _taskStatus = value; }
        }

        // Дата/время результата
        public string TaskTimestamp
        {
            get { return _taskTimestamp; }
            set { _taskTimestamp = value; }
        }

        /// <summary>
        /// 0 - нет результата (или выполняется), 1 - выполнено, меньше 0 - код ошибки
        /// (-2 прервано пользователем, -4 ошибка обмена, -5 нет файла ПО, -14 ошибка журнала,
        /// -15 неверный тип задачи, -16/-17 журнал не поддерживается).
        /// </summary>
        public int TaskError
        {
            get { return _taskError; }
            set { _taskError = value; }
        }

        /// <summary>
        /// Шаг выполнения (MirevelDeviceTaskActiveState): 0 - не выполняется, 1 - запуск,
        /// 2 - идет обмен, 3 - завершено (на следующем шаге - "ОК"). Не сохраняется: после
        /// загрузки задача не считается начатой.
        /// </summary>
        [XmlIgnore]
        public int TaskActiveState
        {
            get { return _taskActiveState; }
            set { _taskActiveState = value; }
        }

        // Номер в упорядоченном списке задач модели (TaskCollOrdered), пересчитывается при загрузке
        [XmlIgnore]
        public int TaskIndex
        {
            get { return _taskIndex; }
            set { _taskIndex = value; }
        }

        public MirevelDeviceTask()
        {
            _taskTyp = TaskType.FirmwareUpdate;
            _taskIsEnabled = false;
            _taskParam1 = "";
            _taskStatus = "";
            _taskTimestamp = "";
            _taskError = 0;
            _taskActiveState = MirevelDeviceTaskActiveState.NotActive;
            _taskIndex = 0;
        }

        public MirevelDeviceTask(TaskType taskTyp)
            : this()
        {
            _taskTyp = taskTyp;
        }
    }
}
