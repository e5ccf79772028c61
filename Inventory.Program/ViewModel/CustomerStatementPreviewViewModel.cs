/*
 * Holds one customer statement for a read-only preview page and offers a command to return to the
 * previous page.
 */
using KSMVVM.WPF.ViewModel;
using Inventory.UI;
using Inventory.Common.TransactionInformation.Statement;
using KSMVVM.WPF;
using System.Windows.Input;

namespace Inventory.Program.ViewModel {
    public sealed class CustomerStatementPreviewViewModel : NavigatableViewModelBase {
        public CustomerStatementPreviewViewModel(IAppNavigationService nav, StatementInfo statement)
            : base(nav) {
            Statement = statement;
            GoBack = new BasicCommand(() => Nav.GoBack());
        }

        public ICommand GoBack { get; private set; }

        public StatementInfo Statement { get; private set; }

        /// <summary>
        /// Evaluated on each read, so it follows the statement's current summary count; a statement
        /// with no summaries gives false.
        /// </summary>
        public bool HasTransactions {
            get {
                return Statement.TransactionSummaries.Count > 0;
            }
        }

    }
}
