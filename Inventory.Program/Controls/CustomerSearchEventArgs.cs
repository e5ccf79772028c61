using System;
using Inventory.Common.CustomerInformation;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Gets arguments for events indicating when an item was searched for.
    /// </summary>
    public sealed class CustomerSearchEventArgs : EventArgs
    {
        /// <summary>
        /// Customer is stored as given and may be null.
        /// </summary>
        public CustomerSearchEventArgs(Customer customer)
        {
            this.Customer = customer;
        }

        /// <summary>
        /// Gets the customer that was searched for.
        /// </summary>
        public Customer Customer { get; private set; }
    }
}
