/*
 * Edits a customer category. Save validates the category and the page, clears the data-loss flag,
 * persists the category and navigates back. Cancel clears the flag and navigates back without
 * saving.
 */
using System.Windows.Input;
using Inventory.Common.CustomerInformation;
using Inventory.UI;
using KSMVVM.WPF;
using Inventory.Common.Extensions;

namespace Inventory.Program.ViewModel
{
    public sealed class SingleCustomerCategoryViewModel : NavigatableViewModelBase
    {
        private bool _willLoseDataOnNavigate;
        private IValidatablePage _page;

        public SingleCustomerCategoryViewModel(IAppNavigationService nav, IValidatablePage page, CustomerCategory category, Customer customer)
            : base(nav)
        {
            _page = page;
            Category = category;
            Customer = customer;
            // The same two checks gate CanExecute and are repeated in DoAccept.
            Save = new BasicCommand(DoAccept, CanAccept);
            Cancel = new BasicCommand(() =>
            {
                // Cancel also clears the flag, so leaving without saving is treated as
                // intentional.
                WillLoseDataOnNavigate = false;
                Nav.GoBack();
            });
        }

        public CustomerCategory Category { get; private set; }

        public Customer Customer { get; private set; }

        public ICommand Save { get; private set; }

        public ICommand Cancel { get; private set; }

        public bool WillLoseDataOnNavigate
        {
            get
            {
                return _willLoseDataOnNavigate;
            }
            set
            {
                if (_willLoseDataOnNavigate != value)
                {
                    _willLoseDataOnNavigate = value;
                    OnPropertyChanged(nameof(WillLoseDataOnNavigate));
                }
            }
        }

        private void DoAccept()
        {
            // Invalid input returns silently; no message is shown from here.
            if (!Category.IsValid() || !_page.IsPageValid)
            {
                return;
            }

            // Cleared before navigating so that leaving after a save is not treated as losing
            // data.
            WillLoseDataOnNavigate = false;

            PersistenceContainer.Customer.Save(Category);

            Nav.GoBack();
        }

        private bool CanAccept()
        {
            return Category.IsValid() && _page.IsPageValid;
        }
    }
}
