/*
 * Wraps one OrderItem for WPF binding, passing each editable property straight through to it and
 * answering IDataErrorInfo validation from the item's own indexer and Error. Change notifications
 * raised by the item are relayed as notifications of this view model. The owning OrderViewModel is
 * kept so the line total can follow the order's rounding settings.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Inventory.ViewModel.TransactionInformation
{
    using Common;
    using Common.TransactionInformation;
    using KSMVVM.WPF.ViewModel;

    public sealed class OrderItemViewModel : ViewModelBase, IDataErrorInfo
    {

        /// <summary>
        /// Both arguments are required. The subscription made here is how edits to the item reach
        /// bound controls, whether they come from the view or elsewhere.
        /// </summary>
        public OrderItemViewModel(OrderViewModel order, OrderItem item)
        {
            if (order == null)
                throw new ArgumentNullException("order");
            if (item == null)
                throw new ArgumentNullException("item");

            Order = order;
            Data = item;
            Data.PropertyChanged += Data_PropertyChanged;
        }

        public OrderViewModel Order { get; private set; }
        public OrderItem Data { get; private set; }

        public string this[string columnName]
        {
            get
            {
                // Only names that are real OrderItem properties go to the item's indexer. Any
                // other column gets an empty string, which IDataErrorInfo treats as no error.
                if (typeof(OrderItem).GetProperty(columnName) != null) 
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

        public string Name
        {
            get { return Data.Name; }
            set { Data.Name = value; }
        }

        public string Number
        {
            get { return Data.Number; }
            set { Data.Number = value; }
        }

        public decimal UnitPrice
        {
            get { return Data.UnitPrice; }
            set { Data.UnitPrice = value; }
        }

        public ItemCategory Category
        {
            get { return Data.Category; }
            set { Data.Category = value; }
        }

        public long InvoiceQuantity
        {
            get { return Data.InvoiceQuantity; }
            set { Data.InvoiceQuantity = value; }
        }

        public decimal DiscountRate
        {
            get { return Data.DiscountRate; }
            set { Data.DiscountRate = value; }
        }

        public bool IsTaxExempt
        {
            get { return Data.IsTaxExempt; }
            set { Data.IsTaxExempt = value; }
        }


        public decimal UnitPriceAfterDiscount { get { return Data.UnitPriceAfterDiscount; } }
        public decimal TotalPrice 
        { 
            get 
            {
                // Rounding is set per order. With RoundItemTotals on, 3.335 × 3 = 10.005 is
                // rounded to two decimals using the order's RoundingType; with it off, 10.005 is
                // returned unchanged.
                var price = UnitPriceAfterDiscount * InvoiceQuantity;
                if (Order.RoundItemTotals)
                    return InventoryMath.Round(price, 2, Order.RoundingType);
                return price;
            }
        }

        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names this view model doesn't expose are dropped, so bindings only hear about
            // properties they can read here.
            if (typeof(OrderItemViewModel).GetProperty(e.PropertyName) != null)
                OnPropertyChanged(e.PropertyName);
        }

    }
}
