/*
 * Models one line of an order. It takes a catalog item's identity and price from a BaseItem and
 * adds this order's quantity, discount rate and tax flag. UnitPriceAfterDiscount and TotalPrice
 * are computed on each read, so every setter also raises change notices for the derived values it
 * affects. Equality compares every field, while the hash uses Id alone.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.TransactionInformation
{
	public sealed class OrderItem : BaseItem, IEquatable<OrderItem>
	{
		/// <summary>
		/// Copies the item fields one at a time. UnitPrice goes through the override's setter into
		/// this class's own backing field. Discount and quantity are stored directly with no
		/// notices, and IsTaxExempt starts false.
		/// </summary>
		public OrderItem(BaseItem baseItem, decimal discountRate, long quantity)
		{
			this.Id = baseItem.Id;
			this.Name = baseItem.Name;
			this.Number = baseItem.Number;
			this.UnitPrice = baseItem.UnitPrice;
			this.Category = baseItem.Category;
			_discountRate = discountRate;
			_orderQuantity = quantity;
		}

		public OrderItem() { }

		private long _orderQuantity;
		/// <summary>
		/// The Range attribute only declares the 1 to long.MaxValue rule for validators. The setter
		/// itself stores any value.
		/// </summary>
		[Display(Name = "OrderItem_InvoiceQuantity", ResourceType = typeof(Resources.NameResources))]
		[Range(1d, long.MaxValue, ErrorMessageResourceName = "InvoiceQuantityOutOfRange", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		public long InvoiceQuantity
		{
			get { return _orderQuantity; }
			set
			{
				if (_orderQuantity != value)
				{
					_orderQuantity = value;
					// Quantity has no effect on the discounted unit price, so only TotalPrice is
					// re-announced beside it.
					this.OnPropertyChanged("InvoiceQuantity");
					this.OnPropertyChanged("TotalPrice");
				}
			}
		}

		private decimal _unitPrice;
		[Display(Name = "BaseItem_UnitPrice", ResourceType = typeof(Resources.NameResources))]
		public override decimal UnitPrice
		{
			get { return _unitPrice; }
			set
			{
				if (_unitPrice != value)
				{
					_unitPrice = value;
					this.OnPropertyChanged("UnitPrice");
					this.OnPropertyChanged("UnitPriceAfterDiscount");
					this.OnPropertyChanged("TotalPrice");
				}
			}
		}

		private decimal _discountRate;
		[Display(Name = "OrderItem_DiscountRate", ResourceType = typeof(Resources.NameResources))]
		[Range(typeof(decimal), "0", "1", ErrorMessageResourceName = "DiscountRateOutOfRange", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		public decimal DiscountRate
		{
			get { return _discountRate; }
			set
			{
				if (_discountRate != value)
				{
					_discountRate = value;
					this.OnPropertyChanged("DiscountRate");
					this.OnPropertyChanged("UnitPriceAfterDiscount");
					this.OnPropertyChanged("TotalPrice");
				}
			}
		}

		private bool _taxExempt;
		[Display(Name = "OrderItem_IsTaxExempt", ResourceType = typeof(Resources.NameResources))]
		public bool IsTaxExempt
		{
			get { return _taxExempt; }
			set
			{
				if (_taxExempt != value)
				{
					_taxExempt = value;
					this.OnPropertyChanged("IsTaxExempt");
				}
			}
		}

		[Display(Name = "OrderItem_UnitPriceAfterDiscount", ResourceType = typeof(Resources.NameResources))]
		public decimal UnitPriceAfterDiscount
		{
			// Example: UnitPrice 20 and DiscountRate 0.25 give 20 × 0.75 = 15. A rate of 0 keeps
			// the full price, and a rate of 1 gives zero.
			get {  return this.UnitPrice * (decimal.One - this.DiscountRate); }
		}

		[Display(Name = "OrderItem_Total", ResourceType = typeof(Resources.NameResources))]
		public decimal TotalPrice
		{
			// Continuing the example, 15 × InvoiceQuantity 4 = 60.
			get { return this.UnitPriceAfterDiscount * this.InvoiceQuantity; }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as OrderItem);
		}

		public bool Equals(OrderItem other)
		{
			if (other == null)
			{
				return false;
			}

			// Name and Number are compared ordinally, so a difference in case alone makes two
			// items unequal.
			return
				 this.Id == other.Id
				&& string.Equals(this.Name, other.Name, StringComparison.Ordinal)
				&& string.Equals(this.Number, other.Number, StringComparison.Ordinal)
				&& this.Category == other.Category
				&& _unitPrice == other._unitPrice
				&& _orderQuantity == other._orderQuantity
				&& _discountRate == other._discountRate
				&& _taxExempt == other._taxExempt;
		}

		public override int GetHashCode()
		{
			// Equal items always share an Id, so hashing Id alone stays consistent with Equals.
			return this.Id.GetHashCode();
		}

		public static bool operator ==(OrderItem lhs, OrderItem rhs)
		{
			// Handles the same instance and two nulls before Equals, so a null left operand is
			// never dereferenced.
			if (object.ReferenceEquals(lhs, rhs))
			{
				return true;
			}

			if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
			{
				return false;
			}

			return lhs.Equals(rhs);
		}

		public static bool operator !=(OrderItem lhs, OrderItem rhs)
		{
			return !(lhs == rhs);
		}
	}
}
