/*
 * A flat read-only row for listing an order or payment. The Display attributes take their column
 * labels from NameResources entries by key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Inventory.Common.Resources;

namespace Inventory.Common.TransactionInformation
{
    public sealed class TransactionSummary
    {
        public long Id { get; set; }

        [Display(Name = "Transaction_DateCreated", ResourceType = typeof(NameResources))]
        public DateTime DateCreated { get; set; }

        public long CustomerId { get; set; }

        [Display(Name = "Transaction_Customer", ResourceType = typeof(NameResources))]
        public string CustomerName { get; set; }
        public string Number { get; set; }

        public string Notes { get; set; }
        public string PrivateNotes { get; set; }
        public string PaymentMethod { get; set; }
        public bool IsHidden { get; set; }

        /// <summary>
        /// Owed and Paid are separate columns, so one row can show the amount charged and the
        /// amount paid apart.
        /// </summary>
        [Display(Name = "Transaction_Owed", ResourceType = typeof(NameResources))]
        public decimal Owed { get; set; }

        [Display(Name = "Transaction_Paid", ResourceType = typeof(NameResources))]
        public decimal Paid { get; set; }

        [Display(Name = "Transaction_Type", ResourceType = typeof(NameResources))]
        public TransactionType TransactionType { get; set; }

        /// <summary>
        /// Nullable, so a transaction may have no modification time. GetTransactionLastModified
        /// returns this value.
        /// </summary>
        public DateTime? LastModified { get; set; }
    }
}
