using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Inventory.Common.InventoryInformation.Check;
using Inventory.Program.Controls;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;

namespace Inventory.Program
{
    /// <summary>
    /// A page that allows a user to view the discrepancies from bin checks.
    /// </summary>
    public partial class InventoryCheckCorrectionPage : BasePage
    {
        private InventoryCheckCorrectionViewModel _model;

        /// <summary>
        /// Creates a new InventoryCheckCorrectionPage.
        /// </summary>
        /// <param name="discrepancies">The discrepancies that resulted from regular inventory
        /// checks. Can be empty but not null.</param>
        public InventoryCheckCorrectionPage(ICollection<InventoryDiscrepancy> discrepancies)
        {
            InitializeComponent();
            _model = new InventoryCheckCorrectionViewModel(new PageNavigationService(this), discrepancies);
            this.DataContext = _model;
            // Add the correction controls.
            int row = 0;
            // Each discrepancy gets its own auto-sized row, in collection order, starting at row
            // zero.
            foreach (InventoryDiscrepancy discrepancy in discrepancies)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto
                });
                var correctionControl = new InventoryScanCorrectionControl(discrepancy);
                Grid.SetRow(correctionControl, row);
                mainGrid.Children.Add(correctionControl);
                row++;
            }
            // Add a notification if there's nothing to correct.
            if (discrepancies.Count == 0)
            {
                // With no discrepancies no rows are added, so the notice sits in the grid's
                // implicit first row.
                var textBlock = new TextBlock();
                textBlock.Inlines.Add(InterfaceResources.InventoryCheck_NothingToCorrect);
                mainGrid.Children.Add(textBlock);
            }
            // Warnings stay suppressed until the page has loaded, so building the page does not by
            // itself prompt about lost data.
            Loaded += (sender, e) => SuppressNavigationWarning = false;
        }

        /// <inheritdoc />
        public override bool WillLoseDataOnNavigate
        {
            // The navigation flags live in the view model, so the page and the model always report
            // the same state.
            get { return _model.WillLoseDataOnNavigate; }
            set { _model.WillLoseDataOnNavigate = value; }
        }

        /// <inheritdoc />
        public override bool SuppressNavigationWarning
        {
            get { return _model.SuppressNavigationWarning; }
            set { _model.SuppressNavigationWarning = value; }
        }
    }
}
