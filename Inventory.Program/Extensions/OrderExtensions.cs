/*
 * Resets an order in place, either to a blank order with a given tax rate and rounding, or to the
 * fields and items of another order.
 */
using Inventory.Common.TransactionInformation;
using System;
using Inventory.Common;

namespace Inventory.Program.Extensions
{
    public static class OrderExtensions
    {
        /// <summary>
        /// LastModified is not changed by this overload; only the other overload copies it.
        /// </summary>
        public static void Reset(this Order order, decimal salesTaxPercentage, RoundingType roundingType)
        {
            // The tax rate and rounding come from the caller; every other field set below goes to
            // zero, empty or false.
            order.SalesTaxPercentage = salesTaxPercentage;
            order.RoundingType = roundingType;

            order.Items.Clear();
            order.CustomerId = 0;
            order.Number = string.Empty;
            order.Shipping = 0m;
            order.Id = 0;
            // A blank order is dated with the local time at which it is reset.
            order.DateCreated = DateTime.Now;
            order.IsHidden = false;
            order.IsOnCredit = false;
            order.Notes = string.Empty;
            order.PrivateNotes = string.Empty;
            order.PaymentMethod = string.Empty;
        }

        public static void Reset(this Order order, Order previousState)
        {
            order.SalesTaxPercentage = previousState.SalesTaxPercentage;
            order.RoundingType = previousState.RoundingType;

            order.CustomerId = previousState.CustomerId;
            order.Number = previousState.Number;
            order.Shipping = previousState.Shipping;
            order.Id = previousState.Id;
            order.DateCreated = previousState.DateCreated;
            order.IsHidden = previousState.IsHidden;
            order.IsOnCredit = previousState.IsOnCredit;
            order.Notes = previousState.Notes;
            order.PrivateNotes = previousState.PrivateNotes;
            order.PaymentMethod = previousState.PaymentMethod;

            order.LastModified = previousState.LastModified;

            // The order keeps its own Items collection, which is emptied and then refilled with
            // previousState's items in their original order.
            order.Items.Clear();

            foreach (var item in previousState.Items)
            {
                order.Items.Add(item);
            }
        }
    }
}
