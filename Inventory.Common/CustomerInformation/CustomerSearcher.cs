/*
 * Pages through customers for a search, taking page counts and page contents from the customer
 * persistence and the default search from the program options. The constructor starts a default
 * search. PageWithCustomer restarts that search and steps forward until it reaches the page that
 * holds a given customer.
 */
namespace Inventory.Common.CustomerInformation
{
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using Extensions;

    public sealed class CustomerSearcher : BaseSearcher<CustomerSearchOptions, Customer>
    {
        private ICustomerPersistence _customerPersistence;

        public CustomerSearcher(ICustomerPersistence customerPersistence, IOptionsPersistence optionsPersistence)
            : base(optionsPersistence)
        {
            _customerPersistence = customerPersistence;
            var programOptions = OptionsPersistence.GetPrimaryProgramOptions();
            NewSearch(CustomerSearchOptions.DefaultFrom(programOptions));
        }

        public ICustomerPersistence CustomerPersistence
        {
            get { return _customerPersistence; }
        }

        protected override long TotalNumberOfPages(CustomerSearchOptions options)
        {
            return _customerPersistence.GetNumberOfPages(options);
        }

        /// <summary>
        /// Queries persistence on every read with the current options and page number, so nothing
        /// is cached here.
        /// </summary>
        public override ICollection<Customer> CurrentPageBase
        {
            get { return _customerPersistence.GetCustomers(CurrentOptions, CurrentPageNumber); }
        }

        public ICollection<Customer> PageWithCustomer(long id)
        {
            var customerFound = false;

            // Any filters of the current search are dropped, and the scan always starts from a
            // fresh default search.
            var programOptions = OptionsPersistence.GetPrimaryProgramOptions();
            NewSearch(CustomerSearchOptions.DefaultFrom(programOptions));
            while (true)
            {
                if (CurrentPage.Any(c => c.Id == id))
                {
                    customerFound = true;
                    break;
                }
                if (HasNextPage)
                {
                    GoToNextPage();
                }
                else
                {
                    break;
                }
            }
            // Reached when the last page was checked without a match; the searcher is then left on
            // that last page.
            if (!customerFound)
            {
                throw new ArgumentException("Customer not found", "id");
            }
            // The searcher stays on the found page, so later paging continues from there.
            return CurrentPage;
        }
    }
}
