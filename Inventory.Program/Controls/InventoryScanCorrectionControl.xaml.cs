/*
 * Shows one inventory discrepancy; the constructor requires it and sets it as DataContext, so the
 * XAML bindings read from that object.
 */
using Inventory.Common.InventoryInformation.Check;
using System.Windows.Controls;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Interaction logic for InventoryScanCorrectionControl.xaml
    /// </summary>
    public partial class InventoryScanCorrectionControl : UserControl
    {
        public InventoryScanCorrectionControl(InventoryDiscrepancy discrepancy)
        {
            InitializeComponent();

            DataContext = discrepancy;
        }
    }
}
