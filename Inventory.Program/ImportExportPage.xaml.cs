/*
 * Shows the import and export page, with an ImportExportViewModel that navigates through this
 * page's navigation service.
 */
namespace Inventory.Program
{
    using KSMVVM.WPF;

    public partial class ImportExportPage : BasePage
    {
        public ImportExportPage()
        {
            this.InitializeComponent();

            this.DataContext = new ViewModel.ImportExportViewModel(new PageNavigationService(this));
        }
    }
}
