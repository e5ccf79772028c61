using System;
using Inventory.Common.Resources;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.TransactionInformation
{
    /// <summary>
    /// An abstract class that represents a transaction in a business.
    /// </summary>
    public abstract class Transaction : ObservableObject, Common.IMetaSerializable
    {
        private string _memo;
        private DateTime _date;
        private Customer _customer;

        /// <summary>
        /// Gets or sets the Identifier of the customer this transaction is connected with.
        /// </summary>
        [Range(0, long.MaxValue,
            ErrorMessageResourceName = "Transaction_AssociateWithCustomer",
            ErrorMessageResourceType = typeof(Resources.ErrorResources))]
        public virtual long CustomerId
        {
            get
            {
                // The Id is read from and written to the Customer object itself, so changing
                // CustomerId changes the Id of that shared customer instance.
                return _customer.Id;
            }
            set
            {
                _customer.Id = value;
            }
        }

        /// <summary>
        /// Gets or sets the customer this transaction is connected with.
        /// </summary>
        [Display(Name="Transaction_Customer", ResourceType=typeof(NameResources))]
        public Customer Customer
        {
            get
            {
                return _customer;
            }
            set
            {
                // Compares by reference unless Customer overloads the operator, so assigning an
                // equal but different instance still counts as a change.
                if (_customer != value)
                {
                    // The field is set first because the CustomerId setter writes through to
                    // _customer; with a non-null value this writes the customer's own Id back to
                    // it.
                    _customer = value;
                    if (value == null)
                    {
                        CustomerId = 0;
                    }
                    else
                    {
                        CustomerId = value.Id;
                    }
                    OnPropertyChanged("Customer");
                }
            }
        }

        /// <summary>
        /// Gets or sets the memo for this transaction. If this memo is null, empty or consists of whitespace then MemoExists will be false. IE: It does not exist.
        /// </summary>
        [Display(Name="Transaction_Memo", ResourceType=typeof(NameResources))]
        public string Memo
        {
            get
            {
                return _memo;
            }
            set
            {
                if(_memo != value)
                {
                    _memo = value;
                    OnPropertyChanged("Memo");
                    // MemoExists depends on Memo, so listeners are told both values may have
                    // changed.
                    OnPropertyChanged("MemoExists");
                }
            }
        }

        /// <summary>
        /// Gets or sets the date that this transaction occured on.
        /// </summary>
        [Display(Name="Transaction_Date", ResourceType=typeof(NameResources))]
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged("Date");
                }
            }
        }
    }
}
