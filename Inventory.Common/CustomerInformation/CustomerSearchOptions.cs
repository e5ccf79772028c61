/*
 * Holds the settings of a customer search: the text, the page size, the search mode and whether
 * hidden customers show. DefaultFrom builds a starting set from program options. Value equality
 * with a matching hash lets two option sets be compared field by field.
 */
using System;

namespace Inventory.Common.CustomerInformation
{
	public sealed class CustomerSearchOptions : IEquatable<CustomerSearchOptions>
	{
		private string _searchText;
		private long _itemsPerPage;
		private CustomerSearchBy _searchBy;
		private bool _showHidden;

		public static CustomerSearchOptions DefaultFrom(PrimaryProgramOptions options)
		{
			// Starts with empty text rather than null, the page size from the program options,
			// name-or-number search and hidden customers excluded.
			return new CustomerSearchOptions()
			{
				SearchText = string.Empty,
				ItemsPerPage = options.SearchItemsPerPage,
        SearchBy = CustomerSearchBy.NameOrNumber,
				ShowHidden = false
			};
		}

		public string SearchText
		{
			get
			{
				return _searchText;
			}
			set
			{
        _searchText = value;
			}
		}

		public long ItemsPerPage
		{
			get
			{
				return _itemsPerPage;
			}
			set
			{
				_itemsPerPage = value;
			}
		}

		public CustomerSearchBy SearchBy
		{
			get
			{
				return _searchBy;
			}
			set
			{
				_searchBy = value;
			}
		}

		public bool ShowHidden
		{
			get
			{
				return _showHidden;
			}
			set
			{
				_showHidden = value;
			}
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CustomerSearchOptions);
		}

		public bool Equals(CustomerSearchOptions other)
		{
			if (other == null)
			{
				return false;
			}

			// Text is compared ordinally, so two option sets whose text differs only in letter
			// case are not equal.
			return (
				String.Equals(_searchText, other._searchText, StringComparison.Ordinal) &&
				_itemsPerPage == other._itemsPerPage &&
				_showHidden == other._showHidden &&
				_searchBy == other._searchBy
			);
		}

		public override int GetHashCode()
		{
			// Each step multiplies by 23 and adds the next field's hash, mixing in all four fields
			// Equals uses, so equal sets hash alike.
			var hash = 19;
			hash = hash * 23 + _itemsPerPage.GetHashCode();
			hash = hash * 23 + _searchBy.GetHashCode();
			hash = hash * 23 + _showHidden.GetHashCode();
			// Null text adds nothing to the hash, while empty text adds its own hash.
			if (_searchText != null)
			{
				hash = hash * 23 + _searchText.GetHashCode();
			}
			return hash;
		}

		public static bool operator ==(CustomerSearchOptions lhs, CustomerSearchOptions rhs)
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

		public static bool operator !=(CustomerSearchOptions lhs, CustomerSearchOptions rhs)
		{
			return !(lhs == rhs);
		}
	}
}
