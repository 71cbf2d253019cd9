using SharpLib;

namespace DriveConfigurator
{
    /// <summary>
    /// Вкладка изменила то, что показывает дерево устройств: дерево модели перестраивается
    /// (model - модель выбранного узла, может быть null)
    /// </summary>
    public delegate void UpdateTreeStructureHandler(MirevelDeviceModel model);
}
