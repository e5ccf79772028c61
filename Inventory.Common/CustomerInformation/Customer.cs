using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Inventory.Common.CustomerInformation
{
	/// <summary>
	///     Represents a complete customer of the hardware store.
	/// </summary>
	public sealed class Customer : BaseDataErrorInfo, INotifyPropertyChanged, IModel
	{
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "PropertyChanged is calling itself.")]
		public event PropertyChangedEventHandler PropertyChanged;

		private long _id;
		private string _name;
		private string _number;
		private string _notes;
		private decimal _accountBalance;
		private BindingList<CustomerAddress> _addresses;
		private BindingList<CustomerPhoneNumber> _phoneNumbers;
		private BindingList<CustomerEmailAddress> _emailAddresses;
		private CustomerCategory _category;
		private bool _isHidden;
		private DateTime? _lastModified;

		/// <summary>
		/// Initializes a new customer.
		/// </summary>
		public Customer()
		{
			// The three lists are created once and have no setters. Callers change their contents
			// and never replace them, so bindings to the lists stay valid.
			_addresses = new BindingList<CustomerAddress>();
			_phoneNumbers = new BindingList<CustomerPhoneNumber>();
			_emailAddresses = new BindingList<CustomerEmailAddress>();
		}

		/// <summary>
		///     Gets the unique reference number.
		/// </summary>
		[Range(0, long.MaxValue)]
		public long Id
		{
			get { return _id; }
			// Zero marks a customer that has not been saved yet. Save assigns the real id when the
			// customer is added.
			set
			{
				if (_id != value)
				{
					_id = value;
					OnPropertyChanged("Id");
				}
			}
		}

		/// <summary>
		///     Gets the customer's name.
		/// </summary>
		[Required(ErrorMessageResourceName = "NameRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "Customer_Name", ResourceType = typeof(Resources.NameResources))]
		public string Name
		{
			get { return _name; }
			set
			{
				// Ordinal comparison means a change in letter case alone still raises
				// PropertyChanged. Assigning the same text raises nothing.
				if (!String.Equals(_name, value, StringComparison.Ordinal))
				{
					_name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Gets the customer number. This number can be assigned by the store owner in order to 
		/// provide an alternative method of identifying the individual.
		/// </summary>
		[Display(Name = "Customer_Number", ResourceType = typeof(Resources.NameResources))]
		public string Number
		{
			get { return _number; }
			set
			{
				if (!String.Equals(_number, value, StringComparison.Ordinal))
				{
          _number = value;
					OnPropertyChanged("Number");
				}
			}
		}

		/// <summary>
		/// Gets the customer notes.
		/// </summary>
		[Display(Name = "Customer_Notes", ResourceType = typeof(Resources.NameResources))]
		public string Notes
		{
			get { return _notes; }
			set
			{
				if (!String.Equals(_notes, value, StringComparison.Ordinal))
				{
					_notes = value;
					OnPropertyChanged("Notes");
				}
			}
		}

		/// <summary>
		///     Gets the customer's account balance.
		/// </summary>
		[Display(Name = "Customer_AccountBalance", ResourceType = typeof(Resources.NameResources))]
		public decimal AccountBalance
		{
			get { return _accountBalance; }
			set
			{
				if (_accountBalance != value)
				{
					_accountBalance = value;
					OnPropertyChanged("AccountBalance");
					// Owes is derived from the balance and has no setter, so its change must be
					// announced here.
					OnPropertyChanged("Owes");
				}
			}
		}

		/// <summary>
		///     Gets the amount the customer owes, the negated account balance.
		/// </summary>
		[Display(Name = "Customer_Owes", ResourceType = typeof(Resources.NameResources))]
		public decimal Owes
		{
			// A balance of -25.00 gives Owes 25.00. A positive balance, meaning credit, gives a
			// negative Owes.
			get { return _accountBalance * -1; }
		}

		/// <summary>
		///     Gets the customer's addresses.
		/// </summary>
		[Display(Name = "Customer_Addresses", ResourceType = typeof(Resources.NameResources))]
		public BindingList<CustomerAddress> Addresses
		{
			get
			{
				return _addresses;
			}
		}

		/// <summary>
		///     Gets the customer's phone numbers.
		/// </summary>
		[Display(Name = "Customer_PhoneNumbers", ResourceType = typeof(Resources.NameResources))]
		public BindingList<CustomerPhoneNumber> PhoneNumbers
		{
			get
			{
				return _phoneNumbers;
			}
		}

		/// <summary>
		///     Gets the customer's email addresses.
		/// </summary>
		[Display(Name = "Customer_EmailAddresses", ResourceType = typeof(Resources.NameResources))]
		public BindingList<CustomerEmailAddress> EmailAddresses
		{
			get
			{
				return _emailAddresses;
			}
		}

		/// <summary>
		/// Gets the customer's category.
		/// </summary>
		[Display(Name = "Customer_Category", ResourceType = typeof(Resources.NameResources))]
		public CustomerCategory Category
		{
			get { return _category; }
			set
			{
				// The overloaded == compares all category fields. Assigning an equal copy
				// therefore keeps the old instance and raises no event.
				if (_category != value)
				{
					_category = value;
					OnPropertyChanged("Category");
				}
			}
		}

		/// <summary>
		/// Gets a flag indicating if this customer is hidden.
		/// </summary>
		[Display(Name = "Customer_IsHidden", ResourceType = typeof(Resources.NameResources))]
		public bool IsHidden
		{
			get { return _isHidden; }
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
		/// Gets the Date+Time when the customer entry was last modified.
		/// </summary>
		public DateTime? LastModified
		{
			get
			{
				return _lastModified;
			}
			set
			{
				// Nullable comparison: null to null is no change. Null to a value, or a value to
				// null, is a change.
				if (_lastModified != value)
				{
					_lastModified = value;
					OnPropertyChanged("LastModified");
				}
			}
		}

		/// <summary>
		/// Picks the address described as Mailing, then Primary, then the first in the list.
		/// Returns null only when the list is empty. Descriptions must match the resource text
		/// exactly.
		/// </summary>
		public CustomerAddress MailingAddress
		{
			get
			{
				if (_addresses.Count == 0)
				{
					return null;
				}

				if (_addresses.Any(a => a.Description == Resources.CommonResources.CustomerAddress_Mailing))
				{
					return _addresses.First(a => a.Description == Resources.CommonResources.CustomerAddress_Mailing);
				}
				if (_addresses.Any(a => a.Description == Resources.CommonResources.CustomerAddress_Primary))
				{
					return _addresses.First(a => a.Description == Resources.CommonResources.CustomerAddress_Primary);
				}
				return _addresses.First();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private void OnPropertyChanged(string propertyName)
		{
			// The ?. operator reads the handler once, so a subscriber leaving between the check
			// and the call cannot cause a null call.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
