/*
 * Works like the plain provider combo, but takes its names from ThisAppCellProviders.ProvidersColl
 * and adds a final "Настроить..." entry. The table therefore always has one row more than there
 * are providers. SelectedValue is registered separately for this control type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
	//
	// 2 строки в дата-гриде:
	// Режим не регламентируется
	// Настроить...
	//
	public partial class ComboCellProvidersEdtbl : UserControl
	{
		public System.Data.DataTable ProvidersTable
		{
			get { return _providersTable; }
		}
		public static readonly DependencyProperty SelectedValueProperty =
			DependencyProperty.Register(
			"SelectedValue",
			typeof(object),
			typeof(ComboCellProvidersEdtbl),
			new UIPropertyMetadata(null));

		public object SelectedValue
		{
			get { return GetValue(SelectedValueProperty); }
			set
			{
				SetValue(SelectedValueProperty, value);
			}
		}

		public ComboCellProvidersEdtbl()
		{
			InitializeComponent();
			RebuildComboContent();
		}

		//
		// Ребилд содержимого комбо
		//
		public void RebuildComboContent()
		{
			// Detaching and then reattaching the data context makes bindings pick up the
			// replacement table.
			PART_comboBox.DataContext = null;

			// Табличка в комбобокс
			_providersTable = new System.Data.DataTable("Provider");
			_providersTable.Columns.Add("ProviderName", typeof(string));

			foreach (CellProvider item in ThisAppCellProviders.ProvidersColl)
			{
				_providersTable.Rows.Add(new object[] { item.Name });
			}
			// The configure entry is always the last row; with three providers it sits at row
			// index 3.
			_providersTable.Rows.Add(new object[] { "Настроить..." });
			PART_comboBox.DataContext = this;
		}
		private System.Data.DataTable _providersTable;

	}
}
