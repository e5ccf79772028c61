/*
 * Code-behind that shows the delete screen for the given transaction, which it passes straight to
 * its view model.
 */
namespace Inventory.Program
{
    using Common.TransactionInformation;
    using KSMVVM.WPF;

    public partial class DeleteTransactionPage : BasePage
    {
        public DeleteTransactionPage(Transaction transaction)
        {
            this.InitializeComponent();

            this.DataContext = new ViewModel.DeleteTransactionViewModel(new PageNavigationService(this), transaction);
        }
    }
}
