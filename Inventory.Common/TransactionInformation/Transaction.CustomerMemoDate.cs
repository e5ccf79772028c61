using System;
using Inventory.Common.Resources;
using System.ComponentModel.DataAnnotations;
using Inventory.Common.CustomerInformation;

namespace Inventory.Common.TransactionInformation
{
    /// <summary>
    /// An abstract class that represents a transaction in a business.
    /// </summary>
    public abstract partial class Transaction
    {
        private string _memo;
        private DateTime _date;
        private Customer _customer;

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
                    // The field is set first, then CustomerId follows the new customer: its Id,
                    // or 0 without one.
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
        /// Gets whether the memo holds more than white space.
        /// </summary>
        public bool MemoExists
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_memo);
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
