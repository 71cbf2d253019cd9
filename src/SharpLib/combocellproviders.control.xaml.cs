/*
 * Fills the provider combo box with a one-column DataTable built from the names in
 * CellProviderTypes.List. The combo box uses the control itself as its data context. The
 * constructor builds the content, and RebuildComboContent can be called again to refresh it.
 */
using System.Collections.Generic;


using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
	//
	// Всегда имеется строчка "Режим не регламентируется"
	//
	public partial class ComboCellProviders : UserControl
	{
		public System.Data.DataTable ProvidersTable
		{
			get { return _providersTable; }
		}

		public static readonly DependencyProperty SelectedValueProperty =
			DependencyProperty.Register(
			"SelectedValue",
			typeof(object),
			typeof(ComboCellProviders),
			new UIPropertyMetadata(null));

		public object SelectedValue
		{
			get { return GetValue(SelectedValueProperty); }
			set
			{
				SetValue(SelectedValueProperty, value);
			}
		}

		public ComboCellProviders()
		{
			InitializeComponent();
			RebuildComboContent();
		}

		public void RebuildComboContent()
		{
			// The data context is detached first and reattached at the end, so bindings read the
			// newly created table rather than the old instance.
			PART_comboBox.DataContext = null;

			// Табличка в комбобокс
			_providersTable = new System.Data.DataTable("Provider");
			_providersTable.Columns.Add("ProviderName", typeof(string));

			// Each row holds one provider's Name, in list order.
			foreach (CellProvider item in CellProviderTypes.List)
			{
				_providersTable.Rows.Add(new object[] {item.Name});
			}

			PART_comboBox.DataContext = this;
		}
		private System.Data.DataTable _providersTable;
	}
}
