using System.Windows.Input;

namespace DriveConfigurator {
  /// <summary>
  /// Кастомные команды DeviceTree
  /// </summary>
  public static class DeviceTreeCustomCommands {
    /// <summary>
    /// Удалить текущий элемент
    /// </summary>
    public static RoutedCommand DoItemDel = new RoutedCommand();
    /// <summary>
    /// Показать свойства текущего элемента в панели
    /// </summary>
    public static RoutedCommand DoItemSel = new RoutedCommand();
  }

}
