/*
 * Presents an Order to WPF bindings, forwarding its fields, totals, validation and change
 * notifications. It also keeps a BindingList of OrderItemViewModel wrappers in step with the
 * order's own item list. Whenever that list raises ListChanged, SyncItems drops wrappers whose
 * item is gone and creates wrappers for new items. Adding and removing lines goes through the
 * Order itself, and within this class Items is edited only by SyncItems, in response to those
 * events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Inventory.ViewModel.TransactionInformation
{
    using Common;
    using Common.InventoryInformation;
    using Common.TransactionInformation;
    using KSMVVM.WPF.ViewModel;

    public sealed class OrderViewModel : ViewModelBase, IDataErrorInfo
    {
        public OrderViewModel(Order data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Items must exist before SyncItems runs and before the ListChanged handler can fire,
            // since both enumerate it.
            Items = new BindingList<OrderItemViewModel>();

            Data = data;
            Data.PropertyChanged += Data_PropertyChanged;
            Data.Items.ListChanged += Items_ListChanged;
            // Picks up the items the order already holds; later changes arrive through
            // Items_ListChanged.
            SyncItems();
        }

        public Order Data { get; private set; }


        public string this[string columnName]
        {
            get
            {
                // As with the item view model, columns that aren't Order properties report no
                // error.
                if (typeof(Order).GetProperty(columnName) != null)
                    return Data[columnName];
                return string.Empty;
            }
        }
        public string Error { get { return Data.Error; } }

        public long Id
        {
            get { return Data.Id; }
            set { Data.Id = value; }
        }

        public long CustomerId
        {
            get { return Data.CustomerId; }
            set { Data.CustomerId = value; }
        }

        public DateTime DateCreated
        {
            get { return Data.DateCreated; }
            set { Data.DateCreated = value; }
        }

        public string Number
        {
            get { return Data.Number; }
            set { Data.Number = value; }
        }

        public string Notes
        {
            get { return Data.Notes; }
            set { Data.Notes = value; }
        }

        public string PrivateNotes
        {
            get { return Data.PrivateNotes; }
            set { Data.PrivateNotes = value; }
        }

        public string PaymentMethod
        {
            get { return Data.PaymentMethod; }
            set { Data.PaymentMethod = value; }
        }

        public DateTime? LastModified
        {
            get { return Data.LastModified; }
            set { Data.LastModified = value; }
        }

        public bool HasCustomerId { get { return Data.HasCustomerId; } }
        public BindingList<OrderItemViewModel> Items { get; private set; }
        public decimal SalesTaxPercentage
        {
            get { return Data.SalesTaxPercentage; }
            set { Data.SalesTaxPercentage = value; }
        }
        public RoundingType RoundingType
        {
            get { return Data.RoundingType; }
            set { Data.RoundingType = value; }
        }

        public bool RoundItemTotals
        {
            get { return Data.RoundItemTotals; }
            set { Data.RoundItemTotals = value; }
        }

        public decimal Subtotal { get { return Data.Subtotal; } }
        public decimal SalesTaxAmount { get { return Data.SalesTaxAmount; } }
        public decimal Shipping
        {
            get { return Data.Shipping; }
            set { Data.Shipping = value; }
        }
        public decimal Total { get { return Data.Total; } }

        public bool IsOnCredit
        {
            get { return Data.IsOnCredit; }
            set { Data.IsOnCredit = value; }
        }
        public bool AllowPaymentMethodEntry { get { return Data.AllowPaymentMethodEntry; } }
        public bool IsHidden
        {
            get { return Data.IsHidden; }
            set { Data.IsHidden = value; }
        }

        /// <summary>
        /// The new line appears in Items only once Data.Items raises ListChanged and SyncItems
        /// wraps it.
        /// </summary>
        public void AddInventoryItem(InventoryItem itemToAdd, decimal discountRate, bool taxExempt)
        {
            Data.AddInventoryItem(itemToAdd, discountRate, taxExempt);
        }

        public void RemoveItem(OrderItemViewModel item)
        {
            // Takes the wrapper but removes its underlying OrderItem from the order. The wrapper
            // leaves Items when the resulting ListChanged reaches SyncItems.
            Data.RemoveItem(item.Data);
        }

        void SyncItems()
        {
            // Removals are collected first, because removing from Items while enumerating it would
            // invalidate the enumerator.
            var removeList = new List<OrderItemViewModel>();
            foreach (var item in Items)
            {
                if (!Data.Items.Contains(item.Data))
                    removeList.Add(item);
            }
            foreach (var item in removeList)
                Items.Remove(item);

            // Missing wrappers are appended at the end, so after an insert in the middle of
            // Data.Items the two lists can differ in order. For example, [A, B] with C inserted
            // first gives wrappers [A, B, C]. Each check scans all of Items, so a full sync costs
            // time proportional to the product of both list lengths.
            foreach (var dataItem in Data.Items)
            {
                var found = Items.Any(viewModelItem => viewModelItem.Data == dataItem);
                if (!found)
                    Items.Add(new OrderItemViewModel(this, dataItem));
            }
        }

        public decimal SubtotalFor(ItemCategory category)
        {
            return Data.SubtotalFor(category);
        }

        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays only names this class exposes, such as Subtotal or Total, so computed totals
            // refresh in the view when the order reports them.
            if (typeof(OrderViewModel).GetProperty(e.PropertyName) != null)
                OnPropertyChanged(e.PropertyName);
        }

        void Items_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Every kind of list change triggers a full resync, ignoring the change type and index
            // carried in e.
            SyncItems();
        }
    }
}
