/*
 * Shows an import document in two data grids. When the model raises FieldsUpdated, the page
 * rebuilds the import grid's columns, one text column per document field, each bound by that
 * field's name. After loading, both grids get a height cap measured in rows of the import grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Inventory.Common.InventoryInformation.Import;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;

namespace Inventory.Program
{
    /// <summary>
    /// A page that allows a user to import inventory items.
    /// </summary>
    public partial class ImportInventoryPage : BasePage
    {
        private const double ImportGridHeightCoefficient = 8.75;
        private const double BindingGridHeightCoefficient = 5.75;

        private ImportInventoryViewModel _model;

        /// <summary>
        /// Creates a new ImportInventoryPage with the given <see cref="InventoryImportDocument"/>.
        /// </summary>
        /// <param name="document">The import document.</param>
        public ImportInventoryPage(InventoryImportDocument document)
        {
            InitializeComponent();
            _model = new ImportInventoryViewModel(new PageNavigationService(this), document);
            DataContext = _model;
            // Subscribing before Refresh lets a FieldsUpdated raised during that refresh build the
            // columns.
            _model.FieldsUpdated += Model_FieldsUpdated;
            _model.Refresh();
            Loaded += (sender, e) => 
            {
                qtyContextMenuItem.Visibility = _model.QuantityMenuItemVisibility;
                // This is the average row height of the laid-out grid. For example, 200 units over
                // 10 items gives 20, which caps the import grid at 175 and the binding grid at
                // 115.
                double rowHeight = ImportDataGrid.ActualHeight / ImportDataGrid.Items.Count;
                ImportDataGrid.MaxHeight = rowHeight * ImportGridHeightCoefficient;
                BindingDataGrid.MaxHeight = rowHeight * BindingGridHeightCoefficient;
            };
        }

        private void Model_FieldsUpdated(object sender, System.EventArgs e)
        {
            // Clearing first keeps the columns of an earlier field list from piling up beside the
            // new ones.
            ImportDataGrid.Columns.Clear();
            foreach (InventoryImportField field in _model.Document.Fields)
            {
                var column = new DataGridTextColumn()
                {
                    Header = field.Name,
                    Binding = new Binding(field.Name)
                };
                ImportDataGrid.Columns.Add(column);
            }
        }
    }
}
