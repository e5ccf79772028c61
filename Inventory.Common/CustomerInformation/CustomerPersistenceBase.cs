/*
 * Implements the shared save, balance-update and paging rules for customers and customer
 * categories, and leaves storage and lookups to abstract members that a subclass supplies. Each
 * Save overload validates its object and stamps LastModified. It then calls AddBase when the Id is
 * 0 and UpdateBase otherwise, and raises an add or update notification through the matching
 * notifier. A subclass must assign DefaultCustomerCategory before any customer without a category
 * is saved.
 */
namespace Inventory.Common.CustomerInformation
{
    using System;
    using System.Collections.Generic;
    using Extensions;

    public abstract class CustomerPersistenceBase : ICustomerPersistence
    {
        /// <summary>
        /// Backing value for DefaultCustomerCategory; it stays null until a subclass assigns it.
        /// </summary>
        private CustomerCategory _defaultCustomerCategory;

        /// <summary>
        /// The AddBase overloads return the id that storage assigned, and Save writes that id back
        /// onto the object before notifying.
        /// </summary>
        protected abstract long AddBase(Customer customer);
        protected abstract void UpdateBase(Customer customer);
        protected abstract long AddBase(CustomerCategory category);
        protected abstract void UpdateBase(CustomerCategory category);

        /// <summary>
        /// The getter throws InvalidOperationException while no default has been set. Otherwise it
        /// returns the result of Copy() on the stored value, not the stored reference itself.
        /// </summary>
        protected CustomerCategory DefaultCustomerCategory
        {
            get
            {
                if (_defaultCustomerCategory == null)
                {
                    throw new InvalidOperationException("Implementers must initialize default CustomerCategory");
                }
                return _defaultCustomerCategory.Copy();
            }

            set { _defaultCustomerCategory = value; }
        }

        public CustomerPersistenceBase()
        {
            CustomerChangedNotifier = new PersistenceChangedNotifier<Customer>();
            CategoryChangedNotifier = new PersistenceChangedNotifier<CustomerCategory>();
        }

        /// <summary>
        /// Both notifiers are created in the constructor and never replaced, so listeners attached
        /// once receive every later add or update.
        /// </summary>
        public PersistenceChangedNotifier<Customer> CustomerChangedNotifier { get; private set; }
        public PersistenceChangedNotifier<CustomerCategory> CategoryChangedNotifier { get; private set; }

        public void Save(Customer customer)
        {
            customer.Validate();

            // A customer with no category gets a copy of the default one.
            if (customer.Category == null)
            {
                customer.Category = DefaultCustomerCategory;
            }
            else if (customer.Category.Id == 0)
            {
                throw new ArgumentException("Please add the customer category before assigning that category to a customer.", "customer");
            }

            // Id 0 marks a new customer; any other Id is treated as an update of a stored record.
            if (customer.Id == 0)
            {
                customer.LastModified = DateTime.Now;
                customer.Id = AddBase(customer);
                CustomerChangedNotifier.Notify(PersistenceChangedEventArgs<Customer>.GenerateArgsForAdd(customer));
            }
            else
            {
                // The stored record serves both for the balance check and as the old state in the
                // update notification.
                Customer persisted = GetCustomer(customer.Id);
                // Balance changes are rejected here and must go through UpdateBalance. For
                // example, a stored balance of 100.00 against an incoming 120.00 throws before
                // anything is written.
                if (persisted.AccountBalance != customer.AccountBalance)
                {
                    throw new ArgumentException("Update(Customer) cannot update account balance", "customer");
                }
                customer.LastModified = DateTime.Now;
                UpdateBase(customer);
                CustomerChangedNotifier.Notify(
                    PersistenceChangedEventArgs<Customer>.GenerateArgsForUpdate(persisted, customer));
            }
        }

        public abstract Customer GetCustomer(long id);
        public abstract CustomerSummary GetSummary(long id);

        public void Save(CustomerCategory category)
        {
            category.Validate();

            if (category.Id == 0)
            {
                category.LastModified = DateTime.Now;
                category.Id = AddBase(category);
                CategoryChangedNotifier.Notify(
                    PersistenceChangedEventArgs<CustomerCategory>.GenerateArgsForAdd(category));
            }
            else
            {
                // Only updates are checked: a category with Id 1 can be saved only with a
                // DefaultDiscountRate of zero. So Id 1 with rate 0.1 throws, while Id 2 with rate
                // 0.1 is saved. Adds skip this check.
                if (category.Id == 1 && category.DefaultDiscountRate != 0)
                {
                    throw new
                        ArgumentException("Cannot update the discount rate of the default category", "category");
                }

                // Read before UpdateBase so that it still holds the values from before the change.
                CustomerCategory persisted = GetCategory(category.Id);

                category.LastModified = DateTime.Now;
                UpdateBase(category);
                // The stored category goes first as the old state, as in the customer update.
                CategoryChangedNotifier.Notify(
                    PersistenceChangedEventArgs<CustomerCategory>.GenerateArgsForUpdate(persisted, category));
            }
        }

        public void UpdateBalance(long customerId, decimal newAccountBalance)
        {
            var customer = GetCustomer(customerId);
            if (customer == null)
            {
                throw new ArgumentException("Invalid ID", "customerId");
            }

            // Fetched a second time so the notification gets an object the balance change below
            // does not touch; the first instance is the one that gets changed. This path neither
            // sets LastModified nor calls Validate.
            Customer oldCustomer = GetCustomer(customerId);
            customer.AccountBalance = newAccountBalance;
            UpdateBase(customer);
            CustomerChangedNotifier.Notify(PersistenceChangedEventArgs<Customer>.GenerateArgsForUpdate(oldCustomer, customer));
        }

        public abstract CustomerCategory GetCategory(long id);

        public virtual DateTime? GetCustomerLastModified(long id)
        {
            var customer = GetCustomer(id);
            if (customer == null)
            {
                throw new ArgumentException("not found", "id");
            }
            return customer.LastModified;
        }

        public virtual DateTime? GetCategoryLastModified(long id)
        {
            var category = GetCategory(id);
            if (category == null)
            {
                throw new ArgumentException("not found", "id");
            }
            return category.LastModified;
        }

        public abstract ICollection<Customer> GetCustomers(CustomerSearchOptions options, long pageNumber);

        /// <summary>
        /// Counts matching customers with GetCount, then lets InventoryMath.NumberOfPages turn that
        /// total and options.ItemsPerPage into a page count.
        /// </summary>
        public long GetNumberOfPages(CustomerSearchOptions options)
        {
            long total = GetCount(options);
            return InventoryMath.NumberOfPages(total, options.ItemsPerPage);
        }

        /// <summary>
        /// Lazy: nothing is counted until enumeration starts, and each zero-based page is queried
        /// only when the caller moves on to it. With 3 pages, pages 0, 1 and 2 are fetched in turn.
        /// </summary>
        public IEnumerable<IEnumerable<Customer>> GetEnumerableForCustomerPages(CustomerSearchOptions options)
        {
            var totalNumberOfPages = GetNumberOfPages(options);
            for (long pageNumber = 0; pageNumber < totalNumberOfPages; pageNumber++)
            {
                yield return GetCustomers(options, pageNumber);
            }
        }

        public abstract long GetCount(CustomerSearchOptions options);
        public abstract ICollection<CustomerCategory> AllCategories { get; }
        public abstract ICustomerBatchPersistence BatchMode();
    }
}
