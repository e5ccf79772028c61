/*
 * Saves orders and payments through abstract storage hooks that derived classes supply, and keeps
 * customer account balances and tracked inventory quantities in step with each add, update and
 * delete. Save sends records with Id zero to Add and the rest to Update. Each path adjusts
 * balances and stock, stamps LastModified, calls the storage hook and raises a change notification
 * through TransactionChangedNotifier. A credit order lowers the customer's balance by its total,
 * and a payment raises it by its amount; deletes reverse these changes. The paging helpers get the
 * page count from GetCount and ItemsPerPage, then fetch each page of summaries lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using Inventory.Common.InventoryInformation;

namespace Inventory.Common.TransactionInformation
{
    /// <summary>
    /// A base class for the Transaction logic. This starts to put the automatic pieces together such as inventory adjustments.
    /// </summary>
    public abstract class TransactionPersistenceBase : ITransactionPersistence
    {
        /// <summary>
        /// Storage hooks for orders. The value AddBase returns becomes order.Id, so it must be the
        /// id the record was stored under.
        /// </summary>
        protected abstract long AddBase(Order order);
        protected abstract void UpdateBase(Order order);
        public abstract Order GetOrder(long id);
        protected abstract void DeleteOrderBase(long orderId);

        /// <summary>
        /// Storage hooks for payments, used in the same way as the order hooks above.
        /// </summary>
        protected abstract long AddBase(Payment payment);
        protected abstract void UpdateBase(Payment payment);
        public abstract Payment GetPayment(long id);
        protected abstract void DeletePaymentBase(long paymentId);


        /// <summary>
        /// GetCount feeds GetNumberOfPages, and GetSummaries is called with zero-based page numbers
        /// by GetEnumerableForPages.
        /// </summary>
        public abstract TransactionSummary GetSummary(long id);
        public abstract ICollection<TransactionSummary> GetSummaries(TransactionSearchOptions options, long pageNumber);
        public abstract long GetCount(TransactionSearchOptions options);
        public abstract ICollection<string> PaymentMethods { get; }
        public abstract void AddPaymentMethod(string paymentMethod);

        protected TransactionPersistenceBase(ICustomerPersistence customerPersistence, IOptionsPersistence optionsPersistence, IInventoryPersistence inventoryPersistence)
        {
            CustomerPersistence = customerPersistence;
            InventoryPersistence = inventoryPersistence;
            OptionsPersistence = optionsPersistence;
            // The notifier is created once per instance and has a private setter, so subscribers
            // stay attached for the life of this object.
            TransactionChangedNotifier = new PersistenceChangedNotifier<Transaction>();
        }

        public ICustomerPersistence CustomerPersistence { get; protected set; }
        public IInventoryPersistence InventoryPersistence { get; protected set; }
        public IOptionsPersistence OptionsPersistence { get; protected set; }

        public PersistenceChangedNotifier<Transaction> TransactionChangedNotifier { get; private set; }


        public void Save(Order order)
        {
            // Validate runs before either path, so an order it rejects changes no balance, stock
            // or storage.
            order.Validate();
            if (order.Id == 0)
                Add(order);
            else
                Update(order);
        }

        private void Add(Order order)
        {
            // The options are read once and used both for numbering and for the inventory
            // adjustment at the end.
            var options = this.OptionsPersistence.GetPrimaryProgramOptions(); //we check to update customer account balances
            // A credit order lowers the balance by its total: a balance of 100 with a total of 30
            // becomes 70. An unknown customer throws before anything is stored.
            if (order.IsOnCredit)
            {
                var customer = CustomerPersistence.GetCustomer(order.CustomerId);
                if (customer == null)
                    throw new ArgumentException("invoice specifies a customer id that is not in customer persistence", "order");

                var updatedBalance = customer.AccountBalance - order.Total;
                CustomerPersistence.UpdateBalance(customer.Id, updatedBalance);
            }

            // A number is generated only when the options say so; otherwise the order keeps the
            // Number the caller set.
            if (options.HasNextOrderNumber)
                order.Number = OptionsPersistence.GenerateOrderNumber();
            order.LastModified = DateTime.Now;

            // The stored id is assigned before the notification, so subscribers see the persisted
            // id.
            order.Id = AddBase(order);
            TransactionChangedNotifier.Notify(PersistenceChangedEventArgs<Transaction>.GenerateArgsForAdd(order));

            // Items with Id zero are skipped because they have no inventory record. Each tracked
            // item's stock drops by its invoiced quantity.
            if (options.TrackInventoryQuantities)
                foreach (var orderItem in order.Items.Where(i => i.Id != 0))
                {
                    var dbItem = InventoryPersistence.GetItem(orderItem.Id);
                    if (dbItem.TrackInventoryQuantity)
                    {
                        dbItem.InventoryQuantity -= orderItem.InvoiceQuantity;
                        InventoryPersistence.Save(dbItem);
                    }
                }
        }

        private void Update(Order order)
        {
            // The stored version is loaded before anything changes. Its effects are reversed
            // below, and it is sent as the old value in the notification.
            var original = GetOrder(order.Id);

            // The original credit total is added back before the new one is subtracted, and the
            // customer is re-read between the two steps. For example, with a balance of 50, an
            // original total of 20 and a new total of 35: 50+20=70, then 70-35=35. This order also
            // handles a change of customer or credit status.
            if (original.HasCustomerId && original.IsOnCredit)
            {
                var customer = CustomerPersistence.GetCustomer(original.CustomerId);
                var updatedBalance = customer.AccountBalance + original.Total;
                CustomerPersistence.UpdateBalance(customer.Id, updatedBalance);
            }
            if (order.HasCustomerId && order.IsOnCredit)
            {
                var customer = CustomerPersistence.GetCustomer(order.CustomerId);
                var updatedBalance = customer.AccountBalance - order.Total;
                CustomerPersistence.UpdateBalance(customer.Id, updatedBalance);
            }

            if (OptionsPersistence.GetPrimaryProgramOptions().TrackInventoryQuantities)
            {
                foreach (var orderItem in order.Items.Where(i => i.Id != 0))
                {
                    // Stock moves by the original quantity minus the new one. If an item goes from
                    // 5 to 8, stock changes by -3. An item new to the order has an original of 0,
                    // so the full quantity is taken.
                    long originalQuantity = 0;
                    var originalOrderItem = original.Items.SingleOrDefault(i => i.Id == orderItem.Id);
                    // Items whose quantity did not change need no stock change and no inventory
                    // lookup.
                    if (originalOrderItem != default(OrderItem) && orderItem.InvoiceQuantity == originalOrderItem.InvoiceQuantity)
                        continue;

                    if (originalOrderItem != default(OrderItem))
                        originalQuantity = originalOrderItem.InvoiceQuantity;

                    var dbItem = InventoryPersistence.GetItem(orderItem.Id);
                    if (dbItem == default(InventoryItem)) throw new ArgumentException("Order specifies an invalid item id", "order");

                    if (dbItem.TrackInventoryQuantity)
                    {
                        dbItem.InventoryQuantity += originalQuantity - orderItem.InvoiceQuantity;
                        InventoryPersistence.Save(dbItem);
                    }
                }

                // Items that were in the stored order but are missing from the updated one return
                // their whole invoiced quantity to stock.
                foreach (var originalItem in original.Items.Where(i => i.Id != 0).Where(removedItem => !order.Items.Any(i => i.Id == removedItem.Id)))
                {
                    var dbItem = InventoryPersistence.GetItem(originalItem.Id);
                    if (dbItem == default(InventoryItem)) throw new ArgumentException("Order specifies an invalid item id", "order");

                    if (dbItem.TrackInventoryQuantity)
                    {
                        dbItem.InventoryQuantity += originalItem.InvoiceQuantity;
                        InventoryPersistence.Save(dbItem);
                    }
                }
            }


            // Storage is written only after the balance and inventory adjustments above.
            order.LastModified = DateTime.Now;
            UpdateBase(order);
            TransactionChangedNotifier.Notify(PersistenceChangedEventArgs<Transaction>.GenerateArgsForUpdate(original, order));
        }

        public void DeleteOrder(long orderId)
        {
            // Deleting reverses Add: the credit total goes back to the customer, and invoiced
            // quantities return to tracked stock before the record is removed.
            var order = GetOrder(orderId);
            if (order == null) throw new ArgumentException("Order not found.", "orderId");

            if (order.HasCustomerId && order.IsOnCredit)
            {
                var customer = CustomerPersistence.GetCustomer(order.CustomerId);
                var updatedBalance = customer.AccountBalance + order.Total;
                CustomerPersistence.UpdateBalance(customer.Id, updatedBalance);
            }

            if (OptionsPersistence.GetPrimaryProgramOptions().TrackInventoryQuantities)
                foreach (var orderItem in order.Items.Where(i => i.Id != 0))
                {
                    var dbItem = InventoryPersistence.GetItem(orderItem.Id);
                    if (dbItem.TrackInventoryQuantity)
                    {
                        dbItem.InventoryQuantity += orderItem.InvoiceQuantity;
                        InventoryPersistence.Save(dbItem);
                    }
                }

            DeleteOrderBase(orderId);
            // The notification carries the order as it was loaded before deletion.
            TransactionChangedNotifier.Notify(PersistenceChangedEventArgs<Transaction>.GenerateArgsForDelete(order));
        }


        public void Save(Payment payment)
        {
            // Validate runs first, and Id zero selects the insert path, as with orders.
            payment.Validate();
            if (payment.Id == 0)
                Add(payment);
            else
                Update(payment);
        }

        private Payment Add(Payment payment)
        {
            // The customer must exist before the payment is stored; otherwise ArgumentException is
            // thrown.
            var customer = CustomerPersistence.GetCustomer(payment.CustomerId);
            if (customer == null)
                throw new ArgumentException("payment specifies a customer id that is not in customer persistence", "payment");

            if (OptionsPersistence.GetPrimaryProgramOptions().HasNextPaymentNumber)
                payment.Number = OptionsPersistence.GeneratePaymentNumber();
            payment.LastModified = DateTime.Now;

            // The payment is stored first, then its amount is added to the balance: 70 + 30 = 100.
            payment.Id = AddBase(payment);

            var updatedAmount = customer.AccountBalance + payment.Amount;
            CustomerPersistence.UpdateBalance(customer.Id, updatedAmount);

            TransactionChangedNotifier.Notify(PersistenceChangedEventArgs<Transaction>.GenerateArgsForAdd(payment));

            // Returns the same instance, now carrying its new Id and any generated Number.
            return payment;
        }

        private void Update(Payment payment)
        {
            var original = GetPayment(payment.Id);
            var customer = CustomerPersistence.GetCustomer(payment.CustomerId);
            if (customer == null)
                throw new ArgumentException("payment specifies a customer id that is not in customer persistence", "payment");

            // For the same customer, the balance moves by the difference: with a balance of 100,
            // an original of 30 and a new amount of 45, it becomes 115.
            if (payment.CustomerId == original.CustomerId)
            {
                var updatedAmount = customer.AccountBalance + payment.Amount - original.Amount;
                CustomerPersistence.UpdateBalance(customer.Id, updatedAmount);
            }
            else
            {
                // When the customer changes, the old customer loses the original amount and the
                // new customer gains the new amount.
                var originalCustomer = CustomerPersistence.GetCustomer(original.CustomerId);
                CustomerPersistence.UpdateBalance(originalCustomer.Id, originalCustomer.AccountBalance - original.Amount);
                CustomerPersistence.UpdateBalance(customer.Id, customer.AccountBalance + payment.Amount);
            }

            payment.LastModified = DateTime.Now;
            UpdateBase(payment);
            TransactionChangedNotifier.Notify(PersistenceChangedEventArgs<Transaction>.GenerateArgsForUpdate(original, payment));
        }

        public void DeletePayment(long paymentId)
        {
            var payment = GetPayment(paymentId);
            if (payment == null) throw new ArgumentException("Payment not found.", "paymentId");

            // Deleting reverses Add by subtracting the payment amount from the customer's balance.
            var customer = CustomerPersistence.GetCustomer(payment.CustomerId);
            var updatedAmount = customer.AccountBalance - payment.Amount;
            CustomerPersistence.UpdateBalance(customer.Id, updatedAmount);

            DeletePaymentBase(paymentId);
            TransactionChangedNotifier.Notify(PersistenceChangedEventArgs<Transaction>.GenerateArgsForDelete(payment));
        }

        /// <summary>
        /// Virtual, so a derived storage can return the timestamp without loading a full summary.
        /// </summary>
        public virtual DateTime? GetTransactionLastModified(long id)
        {
            return GetSummary(id).LastModified;
        }

        public long GetNumberOfPages(TransactionSearchOptions options)
        {
            return InventoryMath.NumberOfPages(GetCount(options), options.ItemsPerPage);
        }

        public IEnumerable<IEnumerable<TransactionSummary>> GetEnumerableForPages(TransactionSearchOptions options)
        {
            // Runs only when enumeration starts. Each page is fetched only when the caller reaches
            // it, so data that changes meanwhile can shift rows between pages.
            var totalNumberOfPages = GetNumberOfPages(options);

            for (long pageNumber = 0; pageNumber < totalNumberOfPages; ++pageNumber)
                yield return GetSummaries(options, pageNumber);
        }
    }
}
