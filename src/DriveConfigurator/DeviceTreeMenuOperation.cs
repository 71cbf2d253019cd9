/*
 * Operations of the device tree's context menu, also used by hotkeys through
 * MainWindow.DoTreeOperation, which sends them with the selected node to OnTreeMenu.
 */
namespace DriveConfigurator
{
    /// <summary>
    /// Операции контекстного меню дерева устройств (Tag пунктов DeviceTreeContextMenu)
    /// </summary>
    public enum DeviceTreeMenuOperation
    {
        RefreshPcnState,
        AddDevice,
        WriteBase,
        ReadBase,
        Command,
        CommandSti,
        CommandModule,
        CommandIfaces,
        /// <summary>
        /// Plain ReadTemplate is replaced by DoTreeOperation with ReadTemplateModule or
        /// ReadTemplateSti, depending on the kind of the selected node.
        /// </summary>
        ReadTemplate,
        ReadTemplateSti,
        ReadTemplateModule,
        WriteTemplate,
        WriteTemplateSti,
        WriteTemplateModule,
        PropView,
        WriteSoft,
        Delete,
        Restart,
        Factory
    }
}
