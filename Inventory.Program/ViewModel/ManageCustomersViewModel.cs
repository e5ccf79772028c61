/*
 * Backs the customer menu page with links to the customer list and to statements, plus a back
 * command. Statements are offered only while HasCustomers is true, and it stays false until
 * Refresh reads it from persistence.
 */
using Inventory.UI;
using KSMVVM.WPF.ViewModel;
using KSMVVM.WPF;
using System.Windows.Input;
using Inventory.Program.Extensions;

namespace Inventory.Program.ViewModel {
    public sealed class ManageCustomersViewModel : NavigatableViewModelBase {

        public ManageCustomersViewModel(IAppNavigationService nav)
            : base(nav) {
            CustomersLink = new BasicCommand(ShowCustomers);
            StatementsLink = new BasicCommand(ShowStatements, CanShowStatements);
            GoBack = new BasicCommand(() => Nav.GoBack());
        }

        public ICommand CustomersLink { get; private set; }
        public ICommand StatementsLink { get; private set; }
        public ICommand GoBack { get; private set; }

        private bool _hasCustomers;
        public bool HasCustomers {
            get {
                return _hasCustomers;
            }
            set {
                if (_hasCustomers != value) {
                    _hasCustomers = value;
                    this.OnPropertyChanged("HasCustomers");
                }
            }
        }
        /// <summary>
        /// Must be called to update HasCustomers, for example when the page is shown; the
        /// constructor never reads it.
        /// </summary>
        public void Refresh() {
            this.HasCustomers = PersistenceContainer.Customer.HasCustomers();
        }

        private void ShowCustomers() {
            Nav.Navigate(() => new CustomersPage());
        }

        private void ShowStatements() {
            Nav.Navigate(() => new CustomersStatementsPage());
        }
        /// <summary>
        /// Reads the cached flag rather than persistence, so it reflects the last Refresh.
        /// </summary>
        private bool CanShowStatements() {
            return this.HasCustomers;
        }





    }
}
