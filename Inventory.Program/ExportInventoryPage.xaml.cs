/*
 * Code-behind for exporting inventory, which shows the items to export in a grid. The view model
 * receives GetPropertiesForExport as a callback, so the grid's visible columns decide which item
 * properties are exported. On load, the page checks that there are items, shows the quantity
 * column only when quantities are tracked, and sets the preview label from the item count.
 */
namespace Inventory.Program
{
    using Common.InventoryInformation;
    using KSMVVM.WPF;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Resources;

    public partial class ExportInventoryPage : BasePage
    {
        private ViewModel.ExportInventoryViewModel _model;

        public ExportInventoryPage()
        {
            this.InitializeComponent();

            this._model = new ViewModel.ExportInventoryViewModel(new PageNavigationService(this), this.GetPropertiesForExport);
            this.DataContext = this._model;
        }

        /// <summary>
        /// Columns are walked in on-screen DisplayIndex order, so a column dragged to the front is
        /// exported first. Hidden columns, unbound columns and columns without a plain Binding are
        /// skipped. Each binding path is looked up as a property name on InventoryItem.
        /// </summary>
        private ICollection<PropertyInfo> GetPropertiesForExport()
        {
            var results = new List<PropertyInfo>();
            foreach (var gridColumn in this.MainDataGrid.Columns.OrderBy(c => c.DisplayIndex))
            {
                var boundColumn = gridColumn as DataGridBoundColumn;
                if (boundColumn != null && gridColumn.Visibility == Visibility.Visible)
                {
                    var binding = boundColumn.Binding as Binding;
                    if (binding != null)
                    {
                        results.Add(typeof(InventoryItem).GetProperty(binding.Path.Path));
                    }
                }
            }

            return results;
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // With no items, this page is replaced by an error page, and the rest of the handler
            // still runs.
            if (!this._model.DisplayItems.Any())
            {
                this.ReplaceWith(new ErrorPage(this, ErrorResources.NoItemsToExport));
            }

            // This also controls the export, because GetPropertiesForExport skips collapsed
            // columns. When quantities are not tracked, the quantity property is left out.
            if (PersistenceContainer.Options.GetPrimaryProgramOptions().TrackInventoryQuantities)
            {
                this.qtyColumn.Visibility = Visibility.Visible;
            }
            else
            {
                this.qtyColumn.Visibility = Visibility.Collapsed;
            }

            // Exactly one item uses the singular text. Any other count goes through the format
            // string, so 5 items gives the format filled with 5.
            if (this._model.DisplayItems.Count == 1)
            {
                this.previewLabel.Content = InterfaceResources.ExportInventoryPage_PreviewOne;
            }
            else
            {
                this.previewLabel.Content = string.Format(CultureInfo.CurrentCulture, InterfaceResources.ExportInventoryPage_PreviewFormat, this._model.DisplayItems.Count);
            }
        }
    }
}
