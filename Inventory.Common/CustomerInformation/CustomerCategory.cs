using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.CustomerInformation
{
	/// <summary>
	///     Represents a category of customers at the hardware store.
	/// </summary>
	public sealed class CustomerCategory : BaseDataErrorInfo
	{
		private long _id;
		private string _name;
		private decimal _defaultDiscount;
		private bool _defaultTaxExempt;
		private DateTime? _lastModified;

		/// <summary>
		/// Validation rules come from the attributes. The setters accept any value, including a
		/// discount rate outside zero to one.
		/// </summary>
		public CustomerCategory()
		{ }

		/// <summary>
		/// Gets the unique identifier of this customer category.
		/// </summary>
		public long Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Gets the name of the category.
		/// </summary>
		[Required(ErrorMessageResourceName = "NameRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "CustomerCategory_Name", ResourceType = typeof(Resources.NameResources))]
		public string Name
		{
			get { return _name; }
      set { _name = value; }
		}

		/// <summary>
		/// Gets the discount rate, a value between zero and one.
		/// </summary>
		[Range(typeof(decimal), "0", "1", ErrorMessageResourceName = "DiscountRateOutOfRange", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "CustomerCategory_DefaultDiscountRate", ResourceType = typeof(Resources.NameResources))]
		public decimal DefaultDiscountRate
		{
			// Only validation enforces the 0 to 1 Range. A stored rate of 0.15 passes, while 15
			// fails validation but is still accepted by the setter.
			get { return _defaultDiscount; }
			set { _defaultDiscount = value; }
		}

		/// <summary>
		/// Gets the flag indicating whether the users of this category should be exempt from tax.
		/// </summary>
		[Display(Name = "CustomerCategory_DefaultTaxExempt", ResourceType = typeof(Resources.NameResources))]
		public bool DefaultTaxExempt
		{
			get { return _defaultTaxExempt; }
			set { _defaultTaxExempt = value; }
		}

		/// <summary>
		/// Gets the date and time when this category was last modified.
		/// </summary>
		public DateTime? LastModified
		{
			get { return _lastModified; }
			set { _lastModified = value; }
		}

		public CustomerCategory Copy()
		{
			return new CustomerCategory
			{
				Id = Id,
				Name = Name,
				DefaultDiscountRate = DefaultDiscountRate,
				DefaultTaxExempt = DefaultTaxExempt,
				LastModified = LastModified
			};
		}

		public override bool Equals(object obj)
		{
			CustomerCategory rhs = obj as CustomerCategory;
			if (rhs == null)
			{
				return false;
			}

			// LastModified is part of equality, so the same category read before and after an edit
			// is unequal. Customer.Category relies on this to raise its change event.
			return (
				_id == rhs._id &&
				_name == rhs._name &&
				_defaultTaxExempt == rhs._defaultTaxExempt &&
				_defaultDiscount == rhs._defaultDiscount &&
				_lastModified == rhs._lastModified
			);
		}

		public override int GetHashCode()
		{
			// The hash uses only _id, keeping it consistent with Equals even though Equals
			// compares more fields.
			return unchecked(19 * 23 + _id.GetHashCode());
		}

		public static bool operator ==(CustomerCategory lhs, CustomerCategory rhs)
		{
			if (Object.ReferenceEquals(lhs, rhs))
			{
				return true;
			}
			if (Object.ReferenceEquals(lhs, null) || Object.ReferenceEquals(rhs, null))
			{
				return false;
			}
			return lhs.Equals(rhs);
		}

		public static bool operator !=(CustomerCategory lhs, CustomerCategory rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Gets the default category, used for new customers if no other category is selected.
		/// </summary>
		public static CustomerCategory Default
		{
      get
			{
				// A new instance is built on every call, with Id zero and no LastModified. Two
				// calls are equal but never the same reference, and Save rejects the result until
				// it has been added.
				return new CustomerCategory()
				{
					Name = "Default",
					DefaultDiscountRate = decimal.Zero,
					DefaultTaxExempt = false
				};
			}
		}
	}
}
