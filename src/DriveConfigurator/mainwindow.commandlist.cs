/*
 * Declares six shared RoutedCommand objects that the main window's command bindings and controls
 * can refer to by static field. Each one is created once, when the class is first used, and the
 * execution logic lives in whichever bindings handle it.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Markup;

using System.Windows;

namespace DriveConfigurator
{
	public static class MainWindowCustomCommands
	{
		public static RoutedCommand DoItemNew		= new RoutedCommand();
		public static RoutedCommand DoReadConf		= new RoutedCommand();
		public static RoutedCommand DoWriteConf		= new RoutedCommand();

		public static RoutedCommand DoLoadTemplate	= new RoutedCommand();

		public static RoutedCommand DoSearchDevs		= new RoutedCommand();
		public static RoutedCommand DoSearchKeys		= new RoutedCommand();
	}
}
