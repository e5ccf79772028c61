/*
 * Holds one email address of a customer, with value equality and a copy method. Equals compares
 * the id, the address and Description ordinally, while the hash uses only the id. The == operators
 * handle reference and null cases before calling Equals.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.CustomerInformation
{
	/// <summary>
	/// Represents a single email address associated with a customer.
	/// </summary>
	public sealed class CustomerEmailAddress : CustomerData, IEquatable<CustomerEmailAddress>
	{
		private string _email;

		public CustomerEmailAddress()
		{ }

		/// <summary>
		///     Gets the email address.
		/// </summary>
		[Required(ErrorMessageResourceName = "EmailRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "Email_Email", ResourceType = typeof(Resources.NameResources))]
		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CustomerEmailAddress);
		}

		public bool Equals(CustomerEmailAddress other)
		{
			// This == goes through the overloaded operator, which returns false for a null right
			// side without calling Equals.
			if (other == null)
			{
				return false;
			}

			return
			(
				Id == other.Id &&
				String.Equals(_email, other._email, StringComparison.Ordinal) &&
				String.Equals(Description, other.Description, StringComparison.Ordinal)
			);
		}

		public override int GetHashCode()
		{
			// The hash depends on Id alone, which fits Equals: equal instances share an Id.
			return unchecked ( 19 * 23 + Id.GetHashCode() );
		}

		public static bool operator ==(CustomerEmailAddress lhs, CustomerEmailAddress rhs)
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

		public static bool operator !=(CustomerEmailAddress lhs, CustomerEmailAddress rhs)
		{
			return !(lhs == rhs);
		}

		public CustomerEmailAddress Copy()
		{
			// The copy carries every field Equals checks, so it compares equal to the source.
			return new CustomerEmailAddress
			{
				Id = Id,
				Email = _email,
				Description = Description
			};
		}

		public override CustomerData CopyData()
		{
			return Copy();
		}
	}
}
