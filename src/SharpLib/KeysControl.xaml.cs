/*
 * Shows and edits the key table of the device model set through the Model dependency property.
 * Assigning Model fills the grid from 100 pre-built KeysViewModel rows and shows or hides the last
 * grid column. The buttons clear keys, load or save them as a text file with one "number;owner"
 * line per slot, or read one key with WindowSearchTm. The row whose TextBox last got focus sets
 * _readKeyIndex, which the read-key button uses. Refresh re-raises row notifications after the
 * model changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;


namespace SharpLib
{
	public partial class KeysControl : UserControl
	{
		/// <summary>
		/// Pool of 100 row view models built once in the constructor and reused for every model, so
		/// each row keeps its slot index.
		/// </summary>
		private ObservableCollection<KeysViewModel> _razdelKeysViewModelAll;
		/// <summary>
		/// The rows bound to the grid: the first KeyGetCountEx() entries of the pool for the
		/// current model.
		/// </summary>
		private ObservableCollection<KeysViewModel> _razdelKeysViewModelColl;
		/// <summary>
		/// Holds the detached last grid column while partitions are hidden. When it is non-null,
		/// the column is out of the grid, so it is neither removed twice nor added twice.
		/// </summary>
		private GridViewColumn _gvcHiddenRazdel;
		/// <summary>
		/// One-based slot number from the tag of the focused row's TextBox. A value of 0 means no
		/// cell has been chosen yet.
		/// </summary>
		private int _readKeyIndex;

		public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel),
			typeof(KeysControl), new PropertyMetadata(OnModelPropertyChanged));
		public MirevelDeviceModel Model
		{
			get { return (MirevelDeviceModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}
		/// <summary>
		/// Each new Model value, null included, goes to SetModel, which rebuilds the rows.
		/// </summary>
		static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var newModel = (MirevelDeviceModel)e.NewValue;
			var dev = sender as KeysControl;
			dev.SetModel(newModel);
		}

		/// <summary>
		/// DataContext is cleared before the collection is rebuilt and set again afterwards. On a
		/// null model, the grid stays unbound and empty. keysCount must not exceed the 100 pooled
		/// rows.
		/// </summary>
		void SetModel(MirevelDeviceModel model)
		{
			_readKeyIndex = 0;
			DataContext = null;
			_razdelKeysViewModelColl.Clear();
			if (model != null)
			{
				int keysCount = model.KeyGetCountEx();
				for (int i = 0; i < keysCount; i++)
				{
					_razdelKeysViewModelAll[i].ApplyViewModel(model);
					_razdelKeysViewModelColl.Add(_razdelKeysViewModelAll[i]);
				}
				// When partitions are hidden, the last column is taken out and stored. When they
				// are visible again, the stored column is appended back to the end.
				if (!model.IsPartitionsVisible())
				{
					if (_gvcHiddenRazdel == null)
					{
						if (PART_gridViewKeys.Columns.Count > 0)
						{
							_gvcHiddenRazdel = PART_gridViewKeys.Columns[(PART_gridViewKeys.Columns.Count - 1)];
							PART_gridViewKeys.Columns.Remove(_gvcHiddenRazdel);
						}
					}
				}
				else
				{
					if (_gvcHiddenRazdel != null)
					{
						PART_gridViewKeys.Columns.Add(_gvcHiddenRazdel);
						_gvcHiddenRazdel = null;
					}
				}

				DataContext = this._razdelKeysViewModelColl;

				RefreshButtonReadKey();

				//выделить после закрузки данных в таблицу
				if (model.KeySelected >= 0)
				{
					PART_listViewRazdelKeys.SelectedIndex = model.KeySelected;
					PART_listViewRazdelKeys.ScrollIntoView(PART_listViewRazdelKeys.Items[0]);
					PART_listViewRazdelKeys.ScrollIntoView(PART_listViewRazdelKeys.Items[model.KeySelected]);
					model.KeySelected = -1;
				}
			}
		}

		static KeysControl()
		{
		}

		public KeysControl()
		{
			_readKeyIndex = 0;
			_gvcHiddenRazdel = null;
			InitializeComponent();
			_razdelKeysViewModelAll = new ObservableCollection<KeysViewModel>();
			for (int i = 0; i < 100; i++)
			{
				_razdelKeysViewModelAll.Add(new KeysViewModel(i));
			}
			_razdelKeysViewModelColl = new ObservableCollection<KeysViewModel>();
		}

		/// <summary>
		/// Clears the selected rows. With no selection, it offers to clear every visible row
		/// instead. The request is refused without a model.
		/// </summary>
		private void PART_buttonClean_Click(object sender, RoutedEventArgs e)
		{
			List<KeysViewModel> keysToClear = new List<KeysViewModel>();
			foreach (KeysViewModel model in PART_listViewRazdelKeys.SelectedItems)
			{
				keysToClear.Add(model);
			}
			MessageBoxResult messageBoxResult = MessageBoxResult.No;
			if (keysToClear.Count > 0)
			{
				if (this.Model == null)
				{
					WindowMessageBox.ShowError("Не выбрано устройство");
					return;
				}
				if (keysToClear.Count > 1)
				{
					messageBoxResult = WindowMessageBox.ShowQuestion("Очистить ключи?");
				}
				else
				{
					messageBoxResult = WindowMessageBox.ShowQuestion("Очистить ключ?");
				}
			}
			else
			{
				// Показать диалоговое окно
				messageBoxResult = WindowMessageBox.ShowQuestion("Очистить все ключи?\n\nДля очистки одного или нескольких ключей сделайте выбор из списка удерживая Shift или Ctrl, затем нажмите 'Очистить'. Ctrl+A выбрать все.");
				if (messageBoxResult == MessageBoxResult.Yes)
				{
					foreach (KeysViewModel keyView in _razdelKeysViewModelColl)
					{
						keysToClear.Add(keyView);
					}
				}
			}
			// Clearing goes through the row setters, so KeyText and KeyOwner are written into the
			// model, and Refresh then updates the grid.
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				for (int i = 0; i < keysToClear.Count; i++)
				{
					keysToClear[i].KeyText = "";
					keysToClear[i].KeyOwner = "";
					if (keysToClear[i].RazdelItems.Count > 0)
					{
						keysToClear[i].RazdelItemSelected = keysToClear[i].RazdelItems[0];
					}
				}
				Refresh();
			}
		}

		/// <summary>
		/// Imports keys line by line into the model. Line i goes to slot i, up to KeyGetCountEx()
		/// lines. Reading stops at end of file or at the first invalid line, and lines before it
		/// stay applied.
		/// </summary>
		private void PART_buttonLoad_Click(object sender, RoutedEventArgs e)
		{
			if (this.Model == null)
			{
				Program.TraceMod(DebugLevel.Error, "App", "Ошибка загрузки файла ключей, нет модели");
				WindowMessageBox.ShowError("Ошибка загрузки файла ключей, нет модели");
				return;
			}
			MirevelDeviceConfig config = this.Model.Config;

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";
			dlg.Filter = "Текстовые документы (*.txt)|*.txt|Все файлы (*.*)|*.*";
			dlg.InitialDirectory = Program.GetInitialFolderOrDefault(FolderTypes.FolderOpenKeys);
			dlg.Title = "Открыть";
			bool? dialogResult = dlg.ShowDialog(Program.CurrentWindow);
			if (dialogResult == true)
			{
				try
				{
					// The folder is remembered before the file is read, so it is kept even if the
					// load fails.
					Program.Config.FolderPaths[(int)FolderTypes.FolderOpenKeys] = Path.GetDirectoryName(dlg.FileName);

					//выполнить открытие и вывод в диалог
					string line;
					var sr = new StreamReader(dlg.FileName, Encoding.Default);
					int keysCount = this.Model.KeyGetCountEx();
					for (int i = 0; i < keysCount; i++)
					{
						line = sr.ReadLine();
						if (line == null)
						{
							break;
						}
						if (line.Length > 67)
						{
							Program.TraceMod(DebugLevel.Error, "App", "OnLoad Ошибка загрузки файла ключей в строке " + (i + 1).ToString() + ", превышение длины строки " + line.Length.ToString());
							WindowMessageBox.ShowError("Ошибка загрузки файла ключей в строке " + (i + 1).ToString() + ", превышение длины строки " + line.Length.ToString());
							break;
						}
						string[] parts = line.Split(';');
						if (parts.Length != 2)
						{
							Program.TraceMod(DebugLevel.Error, "App", "OnLoad Ошибка загрузки файла ключей в строке " + (i + 1).ToString() + ", выделено " + parts.Length.ToString() + " части(ей) вместо 2-х");
							WindowMessageBox.ShowError("Ошибка загрузки файла ключей в строке " + (i + 1).ToString() + ", выделено " + parts.Length.ToString() + " части(ей) вместо 2-х");
							break;
						}
						string keyNumber = parts[0];
						// An empty key number becomes the 16-zero text, the same value Save writes
						// as an empty field. This way, a save followed by a load keeps empty slots
						// empty.
						if (keyNumber.Length == 0)
						{
							keyNumber = "0000000000000000";
						}
						if (keyNumber.Length != 16)
						{
							Program.TraceMod(DebugLevel.Error, "App", "OnLoad Ошибка загрузки файла ключей в строке " + (i + 1).ToString() + ", длина номера ключа " + keyNumber.Length.ToString() + " цифр вместо 16");
							WindowMessageBox.ShowError("Ошибка загрузки файла ключей в строке " + (i + 1).ToString() + ", длина номера ключа " + keyNumber.Length.ToString() + " цифр вместо 16");
							break;
						}
						// Slots outside the visible rows are still checked but not stored.
						if (i < _razdelKeysViewModelColl.Count)
						{
							Model.KeySaveBufferAvoidDuplicates(i, DallasRomId.TextToKey(keyNumber, 0));
							Model.KeyOwners[i] = parts[1];
						}
					}
					sr.Close();

					Refresh();
				}
				catch (Exception ex)
				{
					Program.TraceMod(DebugLevel.Error, "App", "OnLoad Ошибка загрузки файла ключей Exception: " + ex.Message);
					WindowMessageBox.ShowError("Ошибка загрузки из файла, " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Writes one "number;owner" line per slot. Slots past the visible rows are written as ";".
		/// The StreamWriter uses the system default encoding, which matches Load.
		/// </summary>
		private void PART_buttonSave_Click(object sender, RoutedEventArgs e)
		{
			if (this.Model == null)
			{
				Program.TraceMod(DebugLevel.Error, "App", "OnSave Ошибка сохранения в файл ключей, нет модели");
				WindowMessageBox.ShowError("Ошибка сохранения в файл ключей, нет модели");
				return;
			}
			MirevelDeviceConfig config = this.Model.Config;

			//вызвать диалог выбора файла
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = "База электронных ключей";
			dlg.Filter = "Текстовые документы (*.txt)|*.txt|Все файлы (*.*)|*.*";
			dlg.InitialDirectory = Program.GetInitialFolderOrDefault(FolderTypes.FolderSaveKeys);
			dlg.Title = "Сохранить";
			bool? userClickedOK = dlg.ShowDialog(Program.CurrentWindow);
			if (userClickedOK == true)
			{
				try
				{
					Program.Config.FolderPaths[(int)FolderTypes.FolderSaveKeys] = Path.GetDirectoryName(dlg.FileName);

					//выполнить сохранение
					StreamWriter sw = new StreamWriter(dlg.FileName, false, System.Text.Encoding.Default);
					int keysCount = this.Model.KeyGetCountEx();
					for (int i = 0; i < keysCount; i++)
					{
						string keyText = "";
						string keyOwner = "";
						if (i < _razdelKeysViewModelColl.Count)
						{
							string tmk = "";
							// The key text comes from BlockKeys for the first 32 slots. When
							// BlockKeysMars is present, its text is used instead. With neither
							// block, tmk stays empty, fails the 16-digit check and stops the save.
							if (config.BlockKeys != null && i < 32)
							{
								tmk = DallasRomId.KeyToStr(config.BlockKeys.Keys[i].Buffer, 0, 0);
							}
							if (config.BlockKeysMars != null)
							{
								tmk = DallasRomId.KeyToStr(config.BlockKeysMars.Keys[i].Buffer, 0, 0);
							}
							if (tmk.Length != 16)
							{
								Program.TraceMod(DebugLevel.Error, "App", "OnSave Ошибка сохранения в файл ключей в строке " + (i + 1).ToString() + ", длина номера ключа " + tmk.Length.ToString() + " цифр вместо 16");
								WindowMessageBox.ShowError("Ошибка сохранения в файл ключей в строке " + (i + 1).ToString() + ", длина номера ключа " + tmk.Length.ToString() + " цифр вместо 16");
								break;
							}
							keyText = tmk;
							keyOwner = this.Model.KeyOwners[i];
						}
						// An all-zero key is written as an empty field, which Load turns back into
						// zeros.
						if (keyText == "0000000000000000")
						{
							keyText = "";
						}
						sw.WriteLine(keyText + ";" + keyOwner);
					}
					sw.Close();
				}
				catch (Exception ex)
				{
					Program.TraceMod(DebugLevel.Error, "App", "OnSave Ошибка сохранения в файл ключей Exception: " + ex.Message);
					WindowMessageBox.ShowError("Ошибка сохранения в файл, " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Re-raises property notifications on each bound row so the grid shows the model's current
		/// values, then updates the read-key button.
		/// </summary>
		public void Refresh()
		{
			foreach (KeysViewModel model in _razdelKeysViewModelColl)
			{
				model.Refresh();
			}
			RefreshButtonReadKey();
		}

		/// <summary>
		/// The button is enabled only when a model is set and its device type allows reading keys.
		/// </summary>
		public void RefreshButtonReadKey()
		{
			MirevelDeviceModel model = this.Model;
			bool enabled = false;
			if (model != null)
			{
				enabled = MirevelDeviceModelConst.GetKeysReadable(model.Typ);
			}
			PART_buttonReadKey.IsEnabled = enabled;
		}

		/// <summary>
		/// Focus changes can follow edits made elsewhere, so the whole table is refreshed.
		/// </summary>
		private void UserControl_GotFocus(object sender, RoutedEventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// Reads one key into the slot last picked by focus. _readKeyIndex is one-based, so cell 5
		/// is stored at buffer index 4. The key is stored only if the search window reports
		/// completion and the config has a key block.
		/// </summary>
		private void PART_buttonReadKey_Click(object sender, RoutedEventArgs e)
		{
			int readKeyIndex = _readKeyIndex;
			if (readKeyIndex == 0)
			{
				WindowMessageBox.ShowInformation("Сначала выберите ячейку в базе электронных ключей, затем нажмите 'Прочитать электронный ключ...'");
				return;
			}
			MirevelDeviceModel model = this.Model;
			if (model != null)
			{
				WindowSearchTm win = new WindowSearchTm(model);
				win.Title = "Чтение электронного ключа " + readKeyIndex.ToString();
				win.ShowDialog();
				if (win.AllComplete)
				{
					if (model.Config.BlockKeys != null || model.Config.BlockKeysMars != null)
					{
						model.KeySaveBufferAvoidDuplicates(readKeyIndex - 1, win.TmKey);
					}
					Refresh();
				}
			}
		}

		/// <summary>
		/// Records the slot of the focused cell from its TextBox tag, so that the read-key button
		/// knows its target.
		/// </summary>
		private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				_readKeyIndex = (int)textBox.Tag.ToUInt32Ex();
			}
		}
	}

}
