/*
 * Shows the export-all page, with an ExportAllViewModel that navigates through this page's
 * navigation service.
 */
namespace Inventory.Program
{
    using KSMVVM.WPF;

    public partial class ExportAllPage : BasePage
    {
        public ExportAllPage()
        {
            this.InitializeComponent();

            this.DataContext = new ViewModel.ExportAllViewModel(new PageNavigationService(this));
        }
    }
}
