/*
 * Adds or edits one address, phone number or email entry of a customer, choosing the list by
 * comparing TData with the three concrete types. Accept validates the working entry and writes it
 * into that list. Cancel leaves the list as it was, since an existing entry is only changed
 * through a copy. Both commands set SuppressNavigationWarning before navigating back, while
 * WillLoseDataOnNavigate is set true at construction and never cleared here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
    public sealed class SingleCustomerDataViewModel<TData> : NavigatableViewModelBase
        where TData : CustomerData
    {
        private bool _suppressNavigationWarning;
        private bool _willLoseDataOnNavigate;

        private TData _oldData;
        private TData _currentData;

        /// <summary>
        /// An entry already in the customer's list is edited on a copy, which replaces it on
        /// Accept; any other entry is new and is added on Accept.
        /// </summary>
        public SingleCustomerDataViewModel(IAppNavigationService nav, Customer customer, TData data)
            : base(nav)
        {
            Customer = customer;
            // ReferenceEquals makes object identity decide, so an entry equal in value but not the
            // same object is treated as new; Cast<object> lets LINQ run over the non-generic
            // sequence that CustomerList returns.
            if (CustomerList(customer).Cast<object>().Any(d => ReferenceEquals(d, data)))
            {
                _oldData = data;
                // Example: editing a phone number already in PhoneNumbers sets _oldData to that
                // object and edits a copy, so the list sees no change until Accept.
                _currentData = (TData)data.CopyData();
            }
            else
            {
                _currentData = data;
            }

            // Taken once from the entry passed in, so it keeps the description as it was before
            // any edits.
            CurrentDescription = data.Description;
            _willLoseDataOnNavigate = true;
            Accept = new BasicCommand(DoAccept, AcceptCanExecute);
            Cancel = new BasicCommand(DoCancel);
        }

        private static System.Collections.IEnumerable CustomerList(Customer customer)
        {
            // Any TData other than the address and phone types falls through to EmailAddresses
            // here, whereas RemoveOld and AddCurrent throw for types they do not handle.
            if (typeof(TData) == typeof(CustomerAddress))
            {
                return customer.Addresses;
            }
            if (typeof(TData) == typeof(CustomerPhoneNumber))
            {
                return customer.PhoneNumbers;
            }
            return customer.EmailAddresses;
        }

        public ICommand Accept { get; private set; }

        public ICommand Cancel { get; private set; }

        public TData Data
        {
            get
            {
                return _currentData;
            }
        }

        public Customer Customer { get; private set; }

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

        public bool SuppressNavigationWarning
        {
            get
            {
                return _suppressNavigationWarning;
            }
            set
            {
                if (_suppressNavigationWarning != value)
                {
                    _suppressNavigationWarning = value;
                    OnPropertyChanged(nameof(SuppressNavigationWarning));
                }
            }
        }

        public string CurrentDescription { get; private set; }

        public Visibility CurrentDescriptionVisibility
        {
            get
            {
                // A null or empty description collapses the element.
                if (string.IsNullOrEmpty(CurrentDescription))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        private void DoAccept()
        {
            if (!_currentData.IsValid())
            {
                return;
            }

            SuppressNavigationWarning = true;

            // Example: for an edited address the original object is removed and the copy is added,
            // so the entry is re-added rather than updated in place; for a new address only the
            // add happens.
            if (_oldData != null)
            {
                RemoveOld();
            }
            AddCurrent();

            Nav.GoBack();
        }

        private void RemoveOld()
        {
            if (typeof(TData) == typeof(CustomerAddress))
            {
                this.Customer.Addresses.Remove(_oldData as CustomerAddress);
            }
            else if (typeof(TData) == typeof(CustomerPhoneNumber))
            {
                this.Customer.PhoneNumbers.Remove(_oldData as CustomerPhoneNumber);
            }
            else if (typeof(TData) == typeof(CustomerEmailAddress))
            {
                this.Customer.EmailAddresses.Remove(_oldData as CustomerEmailAddress);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        private void AddCurrent()
        {
            if (typeof(TData) == typeof(CustomerAddress))
            {
                this.Customer.Addresses.Add(_currentData as CustomerAddress);
            }
            else if (typeof(TData) == typeof(CustomerPhoneNumber))
            {
                this.Customer.PhoneNumbers.Add(_currentData as CustomerPhoneNumber);
            }
            else if (typeof(TData) == typeof(CustomerEmailAddress))
            {
                this.Customer.EmailAddresses.Add(_currentData as CustomerEmailAddress);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        private bool AcceptCanExecute()
        {
            // The same validation that DoAccept repeats before it changes the list.
            return _currentData.IsValid();
        }

        private void DoCancel()
        {
            // No list change is needed on cancel: a new entry was never added, and an existing one
            // was only copied.
            SuppressNavigationWarning = true;

            Nav.GoBack();
        }
    }
}
