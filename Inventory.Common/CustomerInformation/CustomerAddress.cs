/*
 * Holds one postal address of a customer, with value equality and a field-by-field copy. Equals
 * compares the id, the five address fields and Description ordinally, while the hash uses the id
 * alone, so equal addresses always hash alike. The == operators settle reference and null cases
 * before falling back to Equals.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Inventory.Common.Resources;

namespace Inventory.Common.CustomerInformation
{
	public sealed class CustomerAddress : CustomerData, IEquatable<CustomerAddress>
	{
		private string _streetAddress;
		private string _city;
		private string _entity;
		private string _country;
		private string _postalCode;

		public CustomerAddress()
		{ }

		/// <summary>
		/// StreetAddress, City, Entity and PostalCode are marked Required for validation; Country
		/// is not, so it may be left empty.
		/// </summary>
		[Required(ErrorMessageResourceName = "StreetAddressRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "Address_StreetAddress", ResourceType = typeof(NameResources))]
		public string StreetAddress
		{
			get { return _streetAddress; }
			set { _streetAddress = value; }
		}

		[Required(ErrorMessageResourceName = "CityRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "Address_City", ResourceType = typeof(NameResources))]
		public string City
		{
			get { return _city; }
			set { _city = value; }
		}

		[Required(ErrorMessageResourceName = "EntityRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "Address_Entity", ResourceType = typeof(NameResources))]
		public string Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}

		[Display(Name = "Address_Country", ResourceType = typeof(NameResources))]
		public string Country
		{
			get { return _country; }
			set { _country = value; }
		}

		[Required(ErrorMessageResourceName = "PostalCodeRequired", ErrorMessageResourceType = typeof (Resources.ErrorResources))]
		[Display(Name = "Address_PostalCode", ResourceType = typeof(NameResources))]
		public string PostalCode
		{
			get { return _postalCode; }
			set { _postalCode = value; }
		}

		public override bool Equals(object obj)
		{
			// A null or an object of another type casts to null, which the typed overload turns
			// into false.
			return Equals(obj as CustomerAddress);
		}

		public bool Equals(CustomerAddress other)
		{
			// This == runs the overloaded operator, which returns false for a null right side
			// through its reference checks without calling Equals, so there is no recursion.
			if (other == null)
			{
				return false;
			}

			// Ordinal comparison is case-sensitive, so "Main St" and "main st" differ; two null
			// fields count as equal.
			return
			(
				Id == other.Id &&
				String.Equals(_streetAddress, other._streetAddress, StringComparison.Ordinal) &&
				String.Equals(_city, other._city, StringComparison.Ordinal) &&
				String.Equals(_entity, other._entity, StringComparison.Ordinal) &&
				String.Equals(_country, other._country, StringComparison.Ordinal) &&
				String.Equals(_postalCode, other._postalCode, StringComparison.Ordinal) &&
				String.Equals(Description, other.Description, StringComparison.Ordinal)
			);
		}

		public override int GetHashCode()
		{
			// 19 * 23 folds to 437, giving 437 + Id.GetHashCode(); equal addresses share an Id, so
			// they share a hash.
			return unchecked ( 19 * 23 + Id.GetHashCode() );
		}

		public static bool operator ==(CustomerAddress lhs, CustomerAddress rhs)
		{
			// The same reference, including two nulls, is equal before any null check.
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

		public static bool operator !=(CustomerAddress lhs, CustomerAddress rhs)
		{
			return !(lhs == rhs);
		}

		public CustomerAddress Copy()
		{
			// The copy carries every field Equals checks, so it compares equal to the source.
			return new CustomerAddress 
			{
				Id = Id,
				StreetAddress = _streetAddress,
				City = _city,
				Entity = _entity,
				Country = _country,
				PostalCode = _postalCode,
				Description = Description,
			};
		}

		public override CustomerData CopyData()
		{
			return Copy();
		}
	}
}
