/*
 * Code-behind that shows the customer statements view, backed by a view model that navigates from
 * this page.
 */
namespace Inventory.Program
{
    using KSMVVM.WPF;

    public partial class CustomersStatementsPage : BasePage
    {
        public CustomersStatementsPage()
        {
            this.InitializeComponent();

            this.DataContext = new ViewModel.CustomersStatementsViewModel(new PageNavigationService(this));
        }
    }
}
