/*
 * Edits the application's list of cellular operators in a dialog, working on a list of view models
 * that is copied from ThisAppCellProviders.ProvidersColl when the window loads. Adding, deleting
 * and resetting to defaults write to the provider store and config straight away, while edits to
 * existing rows are written back only when OK is pressed. The list is bound through DataContext,
 * and each bulk change sets it to null first and restores it afterwards. Column layout and window
 * preferences go through Program.Config.PrefProviders, loaded in the constructor and saved on
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharpLib
{
	public partial class WindowProviders : Window
	{
		private ObservableCollection<ProviderViewModel> _providersColl;

		public ObservableCollection<ProviderViewModel> ProvidersColl
		{
			get { return _providersColl; }
		}
		/// <summary>
		/// When true, Window_Loaded removes the grid's column at index 5, so it must be set before
		/// the window loads.
		/// </summary>
		public bool IsHideUssdColumn
		{
			get;
			set;
		}

		public WindowProviders()
		{
			this.IsHideUssdColumn = false;
			this._providersColl = new ObservableCollection<ProviderViewModel>();

			// Must run before the PART_ controls below are touched, because InitializeComponent
			// creates them.
			InitializeComponent();

			this.Owner = Program.CurrentWindow;
			this.ShowInTaskbar = false;

			Program.Config.PrefProviders.Load(this);

			Image add = new Image();
			add.Source = GuiImages.IconAdd.Source;
			this.PART_buttonAdd.Content = add;

			Image del = new Image();
			del.Source = GuiImages.IconDelete.Source;
			this.PART_buttonDel.Content = del;
		}

		//	Window - события
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Unbinds the list while the collection is filled, then rebinds it at the end of the
			// method.
			this.PART_listProviders.DataContext = null;
			foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
			{
				ProviderViewModel pvm = new ProviderViewModel();
				// The icon's display name comes from the CellProviderTypes entry whose IconFile
				// matches. If none matches, ProvIco and ProvIcoFile stay unset, and if several
				// match, the last one wins.
				foreach (CellProvider item in CellProviderTypes.List)
				{
					if (provider.IconFile == item.IconFile)
					{
						pvm.ProvIco = item.Name;
						pvm.ProvIcoFile = item.IconFile;
					}
				}
				pvm.ProvName = provider.Name;
				pvm.ProvLogin = provider.Login;
				pvm.ProvPass = provider.Pass;
				pvm.ProvApn = provider.Apn;
				pvm.ProvUssd = provider.Ussd;
				pvm.ProvUssdSelfNumber = provider.UssdSelfNumber;

				this._providersColl.Add(pvm);						
			}
			if (this.IsHideUssdColumn == true)
			{
				GridViewColumn column = this.PART_gridViewProviders.Columns[5];
				this.PART_gridViewProviders.Columns.Remove(column);
			}
			this.PART_listProviders.DataContext = this;
		}
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Program.Config.PrefProviders.Save(this);
		}

		//	PART_okCancelControl - события
		private void OkClick(object sender, RoutedEventArgs e)
		{
			// Rows are paired with stored providers by name only. A stored provider with no row of
			// the same name is left unchanged.
			foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
			{
				foreach (ProviderViewModel pvm in this._providersColl)
				{
					if (provider.Name == pvm.ProvName)
					{
						Boolean saveProvider = false;
						if (provider.IconFile != pvm.ProvIcoFile)
						{
							provider.IconFile = pvm.ProvIcoFile;
							saveProvider = true;
						}
						if (provider.Login != pvm.ProvLogin)
						{
							provider.Login = pvm.ProvLogin;
							saveProvider = true;
						}
						if (provider.Pass != pvm.ProvPass)
						{
							provider.Pass = pvm.ProvPass;
							saveProvider = true;
						}
						if (provider.Apn != pvm.ProvApn)
						{
							provider.Apn = pvm.ProvApn;
							saveProvider = true;
						}
						if (provider.Ussd != pvm.ProvUssd)
						{
							provider.Ussd = pvm.ProvUssd;
							saveProvider = true;
						}
						if (provider.UssdSelfNumber != pvm.ProvUssdSelfNumber)
						{
							provider.UssdSelfNumber = pvm.ProvUssdSelfNumber;
							saveProvider = true;
						}
						// A provider is passed to ProviderConfigSave only when at least one field
						// differs. For example, changing only the APN sets saveProvider, so that
						// one provider is saved.
						if (saveProvider == false)
						{
							break;
						}
						ThisAppCellProviders.ProviderConfigSave(provider);
						break;
					}
				}
			}
			this.DialogResult = true;
		}
		private void CancelClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void buttonAdd_Click(object sender, RoutedEventArgs e)
		{
			// The limit counts the rows in this dialog: at 100 rows the warning is shown and no
			// prompt opens.
			int maxProviders = 100;
			if (this._providersColl.Count < maxProviders)
			{
				WindowPromt window = new WindowPromt("Введите имя оператора", false, false);
				window.Text = "";
				Nullable<Boolean> ret = window.ShowDialog();
				if (ret == true)
				{
					if (window.Text.Length == 0)
					{
						WindowMessageBox.ShowError("Оператор с пустым именем не может быть создан");
						return;
					}
					// The duplicate check uses exact, case-sensitive string comparison against the
					// rows shown.
					if (IsProviderAlreadyExist(window.Text) == true)
					{
						WindowMessageBox.ShowError("Оператор с указанным именем уже существует");
						return;
					}
					ProviderViewModel provViewModel = new ProviderViewModel();
					provViewModel.ProvName = window.Text;
					provViewModel.ProvIco = "Другой";

					// The new provider is saved and added to the store here, so pressing Cancel
					// afterwards does not remove it.
					CellProvider provider = new CellProvider(ThisAppCellProviders.GetNextId(), window.Text, "provider.others.ico", "", "", "", "", "");
					ThisAppCellProviders.ProviderConfigSave(provider);
					ThisAppCellProviders.ProvidersColl.Add(provider);

					this.PART_listProviders.DataContext = null;
					this._providersColl.Add(provViewModel);
					this.PART_listProviders.DataContext = this;
				}
			}
			else
			{
				WindowMessageBox.ShowWarning("Нельзя добавить более " + maxProviders.ToString() + " операторов");
			}
		}
		private bool IsProviderAlreadyExist(string name)
		{
			foreach (ProviderViewModel provViewModel in this._providersColl)
			{
				if (provViewModel.ProvName == name)
				{
					return true;
				}
			}
			return false;
		}

		private void buttonDel_Click(object sender, RoutedEventArgs e)
		{
			List<ProviderViewModel> provViewModelColl = new List<ProviderViewModel>();
			// Copies SelectedItems first, because removing rows from the bound collection changes
			// the selection while it is being iterated.
			foreach (ProviderViewModel provViewModel in this.PART_listProviders.SelectedItems)
			{
				provViewModelColl.Add(provViewModel);
			}
			if (provViewModelColl.Count > 0)
			{
				MessageBoxResult result;
				if (provViewModelColl.Count > 1)
				{
					result = WindowMessageBox.ShowQuestion("Удалить операторов?");
				}
				else
				{
					// The entry named "Не указан" is protected. On its own it gets a message, and
					// in a multi-selection it is skipped silently by the loop below.
					if (provViewModelColl[0].ProvName == "Не указан")
					{
						WindowMessageBox.ShowInformation("\"Не указан\" удалять нельзя");
						return;
					}
					result = WindowMessageBox.ShowQuestion("Удалить оператора?");
				}
				if (result == MessageBoxResult.Yes)
				{
					this.PART_listProviders.DataContext = null;
					for (int i = 0; i < provViewModelColl.Count; i++)
					{
						if (provViewModelColl[i].ProvName != "Не указан")
						{
							// Deletes only the first stored provider with a matching name, and the
							// row is removed even if no stored provider matched.
							foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
							{
								if (provider.Name == provViewModelColl[i].ProvName)
								{
									ThisAppCellProviders.ProviderConfigDelete(provider);
									break;
								}
							}
							this._providersColl.Remove(provViewModelColl[i]);
						}
					}
					this.PART_listProviders.DataContext = this;
				}
			}
			else
			{
				WindowMessageBox.ShowInformation("Для удаления одного или нескольких операторов сделайте выбор из списка, затем нажмите 'Удалить'");
			}
		}
		private void ItemDel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Passes nulls because buttonDel_Click uses neither its sender nor its event
			// arguments.
			buttonDel_Click(null, null);
			e.Handled = true;
		}

		private void PART_buttonDefaults_Click(object sender, RoutedEventArgs e)
		{
			if (WindowMessageBox.ShowQuestion("Настройки операторов будут сброшены в значения по умолчанию. Продолжить?") == MessageBoxResult.Yes)
			{
				this.PART_listProviders.DataContext = null;

				// Copies the rows first, since removing from an ObservableCollection during a
				// foreach over it throws InvalidOperationException.
				List<ProviderViewModel> provViewModelColl = new List<ProviderViewModel>();
				foreach (ProviderViewModel provViewModel in this._providersColl)
				{
					provViewModelColl.Add(provViewModel);
				}
				for (int i = 0; i < provViewModelColl.Count; i++)
				{
					foreach (CellProvider provider in ThisAppCellProviders.ProvidersColl)
					{
						if (provider.Name == provViewModelColl[i].ProvName)
						{
							ThisAppCellProviders.ProviderConfigDelete(provider);
							break;
						}
					}
					this._providersColl.Remove(provViewModelColl[i]);
				}
				// Recreates each built-in provider with its own Id, saving it to config and the
				// store and adding a matching row.
				foreach (CellProvider cellProvider in CellProviderTypes.List)
				{
					CellProvider provider = new CellProvider(cellProvider.Id, cellProvider.Name, cellProvider.IconFile, cellProvider.Ussd, cellProvider.Login, cellProvider.Pass, cellProvider.Apn, cellProvider.UssdSelfNumber);
					ThisAppCellProviders.ProviderConfigSave(provider);
					ThisAppCellProviders.ProvidersColl.Add(provider);

					ProviderViewModel pvm = new ProviderViewModel();
					pvm.ProvName = cellProvider.Name;
					pvm.ProvIco = cellProvider.Name;
					pvm.ProvLogin = cellProvider.Login;
					pvm.ProvPass = cellProvider.Pass;
					pvm.ProvApn = cellProvider.Apn;
					pvm.ProvUssd = cellProvider.Ussd;
					pvm.ProvUssdSelfNumber = cellProvider.UssdSelfNumber;

					this._providersColl.Add(pvm);
				}
				this.PART_listProviders.DataContext = this;
			}
		}
	}
}
