namespace SharpLib
{
    /// <summary>
    /// Шаг выполнения задачи (MirevelDeviceTask.TaskActiveState). Менеджер задач ведет шаги
    /// числами: 1 - запуск, 2 - идет обмен, 3 - завершено.
    /// </summary>
    public static class MirevelDeviceTaskActiveState
    {
        // Задача не выполняется
        public const int NotActive = 0;
    }
}
