/*
 * Shows the devices known to a MirevelDeviceManager, filtered by a search box, and returns the
 * picked one through SelectedDev with DialogResult. On load the window copies TxtSearch into the
 * box and fills the list. Each key release in the box clears the list and refills it. A numeric
 * text matches serial numbers by prefix, and any text matches object names by case-insensitive
 * substring.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

#endregion

namespace SharpLib
{
	/// <summary>
	/// Строка устройства.
	/// </summary>
	public class WindowSearchDevsInConfItem
	{
		#region Поля

		public uint Sn { get; set; }
		string _objName;
		string _modelName;
		/// <summary>
		/// E.g. object name "Boiler" with Sn 15 gives "Boiler [15]", and an empty name gives "[15]
		/// - " followed by the model description. A null name is not equal to "", so it takes the
		/// first branch.
		/// </summary>
		public string DevName
		{
			get
			{
				return _objName != ""
					   ? _objName + " [" + Sn + "]"
					   : String.Format("[{0}] - {1} ", Sn, _modelName);
			}
		}

		public string DevTyp
		{
			get { return _modelName; }
		}
		#endregion

		#region Конструктор

		/// <summary>
		/// Конструктор.
		/// </summary>
		public WindowSearchDevsInConfItem() { }

		public WindowSearchDevsInConfItem(uint serial, string objName, string modelName)
		{
			Sn = serial;
			_objName = objName;
			_modelName = modelName;
		}
		#endregion
	}

	/// <summary>
	/// Interaction logic for WindowSearchDevsInConf.xaml.
	/// </summary>
	public partial class WindowSearchDevsInConf : Window
	{
		#region Fields

		ObservableCollection<WindowSearchDevsInConfItem> _itemsDevs;
		MirevelDeviceManager _deviceManager;

		#endregion //Fields

		#region Public members

		public WindowSearchDevsInConfItem SelectedDev = null;
		/// <summary>
		/// Can be set before showing to pre-fill the search box; the load handler copies it into
		/// the box.
		/// </summary>
		public string TxtSearch;

		public ObservableCollection<WindowSearchDevsInConfItem> ItemsDevs
		{
			get { return _itemsDevs; }
		}

		#endregion //Public members

		#region Constructor

		public WindowSearchDevsInConf(MirevelDeviceManager deviceManager)
		{
			_deviceManager = deviceManager;
					
			_itemsDevs = new ObservableCollection<WindowSearchDevsInConfItem>();
			TxtSearch = "";

			InitializeComponent();

			Owner = Program.CurrentWindow;
			ShowInTaskbar = false;

			this.DataContext = this;
		}
		#endregion //Constructor

		#region События и обработчики событий


		private void windowSearchDevsInConf_Loaded(object sender, RoutedEventArgs e)
		{
			PART_textEditSearch.Text = TxtSearch;
			UpdateDevFoundList();
			PART_textEditSearch.Focus();
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			// FillSelection leaves SelectedDev null unless exactly one row is selected; setting
			// DialogResult still closes the dialog.
			FillSelection();
			DialogResult = true;
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				DialogResult = false;
		}

		private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			FillSelection();
			DialogResult = true;
			e.Handled = true;
		}

		/// <summary>
		/// Заполнить выбранное устройство устройство из массива.
		/// </summary>
		void FillSelection()
		{
			SelectedDev = null;
			if (listView1.SelectedItems.Count == 1)
			{
				WindowSearchDevsInConfItem row = listView1.SelectedItems[0] as WindowSearchDevsInConfItem;
				if (row != null)
				{
					SelectedDev = row;
				}
			}
		}

		/// <summary>
		/// Appends to _itemsDevs without clearing, so callers clear it first, as the key handler
		/// does.
		/// </summary>
		void UpdateDevFoundList()
		{
			if (TxtSearch != null && TxtSearch.Length > 0)
			{
				foreach (MirevelDeviceModel data in _deviceManager.Models)
				{
					// The serial test applies only when converting the text to a number and back
					// gives the same text. For "12", serial 1205 matches by prefix, and continue
					// stops the same device from being added again by name.
					if (TxtSearch.ToUInt32Ex(10).ToString() == TxtSearch)
					{
						if (data.Serial.ToString().IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							_itemsDevs.Add(new WindowSearchDevsInConfItem(data.Serial, data.ObjName, data.Desc));
							continue;
						}
					}

					if (data.ObjName.IndexOf(TxtSearch, StringComparison.InvariantCultureIgnoreCase) > -1)
					{
						_itemsDevs.Add(new WindowSearchDevsInConfItem(data.Serial, data.ObjName, data.Desc));
					}
				}
			}
			else
			{
				foreach (MirevelDeviceModel data in _deviceManager.Models)
				{
					_itemsDevs.Add(new WindowSearchDevsInConfItem(data.Serial, data.ObjName, data.Desc));
				}
			}

		}

		#endregion //Events

		#region Handled events

		/// <summary>
		/// Every key release rebuilds the list from scratch using the current box text.
		/// </summary>
		private void PART_textEditSearch_KeyUp(object sender, KeyEventArgs e)
		{
			_itemsDevs.Clear();
			TxtSearch = PART_textEditSearch.Text;
			UpdateDevFoundList();
		}
		#endregion //Handled events
	}
}
