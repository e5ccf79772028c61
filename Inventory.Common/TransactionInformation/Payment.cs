using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.TransactionInformation
{
    /// <summary>
    /// Represents a payment by a customer, regardless of whether or not it's associated with
    /// an order.
    /// </summary>
    public sealed class Payment : Transaction
    {
        private decimal _amount;

        /// <summary>
        /// Gets or sets the Identifier of the customer that this payment is tied to.
        /// </summary>
        [Range(1, long.MaxValue)]
        [Display(Name = "Transaction_Customer", ResourceType = typeof(Resources.NameResources))]
        public override long CustomerId
        {
            get
            {
                // The override only changes the validation attributes; storage stays in the base
                // class, which keeps the value on the Customer object.
                return base.CustomerId;
            }
            set
            {
                //initializes base.CustomerId;
                base.CustomerId = value;
            }
        }

        /// <summary>
        /// Gets or sets the amount of this payment. This should be positive even if it is a credit,
        /// because this payment is being added to the credit.
        /// </summary>
        [Display(Name = "Payment_Amount", ResourceType = typeof(Resources.NameResources))]
        public decimal Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                if (_amount != value)
                {
                    _amount = value;
                    OnPropertyChanged("Amount");
                }
            }
        }
    }
}
