using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Inventory.Common.InventoryInformation;
using Inventory.Common.Extensions;
using Inventory.Common.Resources;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.TransactionInformation
{
    /// <summary>
    /// Represents an order.
    /// </summary>
    public sealed class Order : Transaction
    {
        private decimal _salesTaxPercentage;
        private RoundingType _roundingType;
        private decimal _shipping;
        private Nullable<decimal> _subtotal;
        private BindingList<OrderItem> _orderItems;
        private bool _isOnCredit;
        private bool _roundItemTotals;
        private bool _isHidden;


        /// <summary>
        /// salesTaxPercentage is multiplied directly by item prices, so it is a fraction: 0.07 for
        /// a 7% tax.
        /// </summary>
        public Order(decimal salesTaxPercentage, RoundingType roundingType, bool roundItemTotals)
        {
            _salesTaxPercentage = salesTaxPercentage;
            _roundingType = roundingType;
            _roundItemTotals = roundItemTotals;
            _orderItems = new BindingList<OrderItem>();
            // Every add, remove or item change in the list clears the cached subtotal and raises
            // change notifications for the derived totals.
            _orderItems.ListChanged += new ListChangedEventHandler(OrderItemsChanged);
        }

        /// <summary>
        /// Zero tax, RoundUp and no per-item rounding.
        /// </summary>
        public Order() : this(0, RoundingType.RoundUp, false)
        {
            
        }

        /// <summary>
        /// Gets a list of ordered items that are part of this invoice.
        /// </summary>
        [CustomValidation(typeof(Order), "ValidateItems")]
        public BindingList<OrderItem> Items
        {
            get
            {
                return _orderItems;
            }
        }

        /// <summary>
        /// The sales tax percentage that this invoice is at.
        /// </summary>
        [Display(Name = "Order_SalesTaxPercentage", ResourceType=typeof(NameResources))]
        public decimal SalesTaxPercentage
        {
            get
            {
                return _salesTaxPercentage;
            }
            set
            {
                if (_salesTaxPercentage != value)
                {
                    _salesTaxPercentage = value;
                    OnPropertyChanged("SalesTaxPercentage");
                    OnPropertyChanged("SalesTaxAmount");
                    OnPropertyChanged("Total");
                }
            }
        }

        /// <summary>
        /// Gets or sets the rounding type to use when rounding sales tax amount.
        /// </summary>
        public RoundingType RoundingType
        {
            get
            {
                return _roundingType;
            }
            set
            {
                if (_roundingType != value)
                {
                    _roundingType = value;
                    // The cached subtotal was rounded the old way.
                    _subtotal = null;
                    OnPropertyChanged("RoundingType");
                    OnPropertyChanged("Subtotal");
                    OnPropertyChanged("SalesTaxAmount");
                    OnPropertyChanged("Total");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to represent whether item prices are rounded when summing OrderItems for
        /// the subtotal or SalesTaxAmount.
        /// </summary>
        public bool RoundItemTotals
        {
            get
            {
                return _roundItemTotals;
            }
            set
            {
                if (_roundItemTotals != value)
                {
                    _roundItemTotals = value;
                    _subtotal = null;
                    OnPropertyChanged("RoundItemTotals");
                    OnPropertyChanged("Subtotal");
                    OnPropertyChanged("SalesTaxAmount");
                    OnPropertyChanged("Total");
                }
            }
        }

        /// <summary>
        /// Gets the subtotal amount of the order.
        /// </summary>
        [Display(Name = "Order_Subtotal", ResourceType = typeof(NameResources))]
        public decimal Subtotal
        {
            get
            {
                // The subtotal is computed once and cached until the item list raises ListChanged or
                // the rounding changes.
                if (!_subtotal.HasValue)
                {
                    //take the total cost of each item in the order and round it to the second
                    //decimal point.
                    decimal subtotal;
                    // Per-item rounding rounds each line before the sum, and the sum is rounded
                    // again, so the result can differ from rounding the plain sum just once.
                    if (_roundItemTotals)
                    {
                        subtotal = _orderItems.Sum((i) =>
                            {
                                return InventoryMath.Round(i.TotalPrice, 2, _roundingType);
                            });
                    }
                    else
                    {
                        subtotal = _orderItems.Sum((i) => i.TotalPrice);
                    }
                    _subtotal = InventoryMath.Round(subtotal, 2, _roundingType);
                }
                return _subtotal.Value;

            }
        }

        /// <summary>
        /// Gets the amount of sales tax.
        /// </summary>
        [Display(Name = "Order_SalesTaxAmount", ResourceType = typeof(NameResources))]
        public decimal SalesTaxAmount
        {
            get
            {
                // Tax is computed on the unrounded line totals and ignores RoundItemTotals; only
                // the summed tax is rounded. For example, 10.00 taxable at 0.07 gives 0.70, and
                // tax-exempt lines add nothing.
                return InventoryMath.Round(_orderItems.Where(i => i.IsTaxExempt == false)
                    .Sum((i) => i.TotalPrice * _salesTaxPercentage), 2, _roundingType);
            }
        }

        /// <summary>
        /// Gets or sets the shipping cost for this order.
        /// </summary>
        [Display(Name = "Order_Shipping", ResourceType = typeof(NameResources))]
        public decimal Shipping
        {
            get
            {
                return _shipping;
            }
            set
            {
                if (_shipping != value)
                {
                    _shipping = value;
                    OnPropertyChanged("Shipping");
                    OnPropertyChanged("Total");
                }
            }
        }

        /// <summary>
        /// Gets the total price of the order.
        /// </summary>
        [Display(Name = "Order_Total", ResourceType = typeof(NameResources))]
        public decimal Total
        {
            get
            {
                // Subtotal and tax are already rounded; this call also rounds the shipping amount
                // into the final total.
                return InventoryMath.Round((this.Subtotal + this.SalesTaxAmount + Shipping), 2, _roundingType);
            }
        }

        /// <summary>
        /// Gets or sets a value to represent if the user has paid in full or does still need to pay.
        /// </summary>
        [Display(Name = "Order_IsOnCredit", ResourceType = typeof(NameResources))]
        public bool IsOnCredit
        {
            get
            {
                return _isOnCredit;
            }
            set
            {
                if (_isOnCredit != value)
                {
                    _isOnCredit = value;
                    OnPropertyChanged("IsOnCredit");
                    OnPropertyChanged("AllowPaymentMethodEntry");
                }
            }
        }

        /// <summary>
        /// Gets a value to represent if payment methods can be entered.
        /// </summary>
        public bool AllowPaymentMethodEntry
        {
            get
            {
                return !this._isOnCredit;
            }
        }

        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    OnPropertyChanged("IsHidden");
                }
            }
        }
        /// <summary>
        /// Adds an inventory item to the Items collection.
        /// </summary>
        /// <param name="itemToAdd">The inventory item to add.</param>
        /// <param name="discountRate">The discount rate for this item.</param>
        /// <param name="taxExempt">If the item should be not be subject to sales tax.</param>
        public void AddInventoryItem(InventoryItem itemToAdd, decimal discountRate, bool taxExempt)
        {
            //if the collection of order items already has a copy of this inventory item, then just add the quantity
            //to this item.
            OrderItem existingItem = this.Items.SingleOrDefault((i) => i.Id == itemToAdd.Id && i.Id != 0);

            if (existingItem == null)
            {
                //add the new item
                //look if the item should be taxable based on parameters.
                bool isTaxExempt = taxExempt || itemToAdd.TaxExemptByDefault;
                Items.Add(new OrderItem(itemToAdd, discountRate, 1) { IsTaxExempt = isTaxExempt });
            }
            else
            {
                // An existing line only gets its quantity raised by one; the discountRate and
                // taxExempt passed in this call are not applied to it.
                existingItem.InvoiceQuantity++;
            }
        }

        /// <summary>
        /// Removes an item from this order.
        /// </summary>
        /// <param name="item">The item to remove from this order.</param>
        public void RemoveItem(OrderItem item)
        {
            if(item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }
            // Checked separately because BindingList.Remove returns silently when the item is
            // absent.
            if (!this.Items.Contains(item))
            {
                throw new ArgumentException("item must be in the Items collection of this instance", "item");
            }
            Items.Remove(item);
        }

        /// <summary>
        /// This gets the subtotal for a specific category for tax purposes.
        /// </summary>
        public decimal SubtotalFor(ItemCategory category)
        {
            return InventoryMath.Round(_orderItems.Where(i => i.Category == category)
                    .Sum((i) => i.TotalPrice), 2, _roundingType); 
        }

        /// <summary>
        /// Determines whether or not the supplied binding list has at least one valid item.
        /// </summary>
        public static ValidationResult ValidateItems(BindingList<OrderItem> items, ValidationContext context)
        {
            // An empty order fails validation before any item is checked.
            if (items.Count == 0)
            {
                return new ValidationResult("This invoice should have at least one item");
            }
            if (items.Count((i) => !i.IsValid()) > 0)
            {
                //if there were any invalid items create a validation result containing the first invalid item's error string.
                OrderItem invalidItem = items.First((i) => !i.IsValid());
                //this is a bit of a hack because I have no idea how to localize this data. (My limited experience with
                //the IDataErrorInfo interface it apears that it does not even support localization. Period.).
                return new ValidationResult(string.Format("Name: {0} Error: {1}", invalidItem.Name, invalidItem.Error));
            }
            return ValidationResult.Success;
        }

        private void OrderItemsChanged(object sender, ListChangedEventArgs e)
        {
            // The cache must be cleared before the notifications go out, so listeners that read
            // Subtotal get a freshly computed value.
            this._subtotal = null;
            OnPropertyChanged("Subtotal");
            OnPropertyChanged("SalesTaxAmount");
            OnPropertyChanged("Total");
        }
    }
}
