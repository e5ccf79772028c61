/*
 * Holds the header fields of a transaction: id, customer link, creation date, number, notes and
 * payment method. Each setter raises PropertyChanged only when the value actually changes. The
 * constructor stamps DateCreated with local time. The static IncrementNumber derives a next number
 * from a previous one by bumping its trailing digits.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Inventory.Common.TransactionInformation
{
	public abstract partial class Transaction : BaseDataErrorInfo, INotifyPropertyChanged, IModel
	{
		protected Transaction()
		{
			// Runs before any handler can subscribe, so the notice raised by this setter reaches
			// no one.
			this.DateCreated = DateTime.Now;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private long _id;
		public long Id
		{
			get { return _id; }
			set
			{
				if (_id != value)
				{
					_id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}

		private long _customerId;
		/// <summary>
		/// The range admits 0, but HasCustomerId needs a value above 0. A zero id therefore passes
		/// validation while HasCustomerId reports false.
		/// </summary>
		[Display(Name = "Transaction_Customer", ResourceType = typeof(Resources.NameResources))]
		[Range(0, long.MaxValue, ErrorMessageResourceName = "Transaction_AssociateWithCustomer", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		public virtual long CustomerId
		{
			get { return _customerId; }
			set
			{
				if (_customerId != value)
				{
					_customerId = value;
					this.OnPropertyChanged("CustomerId");
					// HasCustomerId is derived from this field, so bindings to it are told to
					// re-read.
					this.OnPropertyChanged("HasCustomerId");
				}
			}
		}

		private DateTime _dateCreated;
		[Display(Name = "Transaction_DateCreated", ResourceType = typeof(Resources.NameResources))]
		public DateTime DateCreated
		{
			get { return _dateCreated; }
			set
			{
				if (_dateCreated != value)
				{
					_dateCreated = value;
					this.OnPropertyChanged("DateCreated");
				}
			}
		}

		private string _number;
		[Display(Name = "Transaction_Number", ResourceType = typeof(Resources.NameResources))]
		public string Number
		{
			get { return _number; }
			set
			{
				if (!string.Equals(_number, value, StringComparison.Ordinal))
				{
					_number = value;
					this.OnPropertyChanged("Number");
				}
			}
		}

		private string _notes;
		[Display(Name = "Transaction_Notes", ResourceType = typeof(Resources.NameResources))]
		public string Notes
		{
			get { return _notes; }
			set
			{
				if (!string.Equals(_notes, value, StringComparison.Ordinal))
				{
					_notes = value;
					this.OnPropertyChanged("Notes");
				}
			}
		}

		private string _privateNotes;
		[Display(Name = "Transaction_PrivateNotes", ResourceType = typeof(Resources.NameResources))]
		public string PrivateNotes
		{
			get { return _privateNotes; }
			set
			{
				if (!string.Equals(_privateNotes, value, StringComparison.Ordinal))
				{
					_privateNotes = value;
					this.OnPropertyChanged("PrivateNotes");
				}
			}
		}

		private string _paymentMethod;
		[Display(Name = "Transaction_PaymentMethod", ResourceType = typeof(Resources.NameResources))]
		public string PaymentMethod
		{
			get { return _paymentMethod; }
			set
			{
				if (!string.Equals(_paymentMethod, value, StringComparison.Ordinal))
				{
					_paymentMethod = value;
					this.OnPropertyChanged("PaymentMethod");
				}
			}
		}

		private DateTime? _lastModified;
		public DateTime? LastModified
		{
			get { return _lastModified; }
			set
			{
				if (_lastModified != value)
				{
					_lastModified = value;
					this.OnPropertyChanged("LastModified");
				}
			}
		}

		public bool HasCustomerId
		{
			get { return _customerId > 0; }
		}

		public static string IncrementNumber(string input)
		{
			// Null, empty or whitespace input comes back unchanged.
			if (string.IsNullOrWhiteSpace(input))
			{
				return input;
			}

			string trimmedNumber = input.Trim();
			// The pattern matches only digits at the very end of the trimmed text. Input without
			// them is returned as given, untrimmed.
			Match match = Regex.Match(trimmedNumber, @"(\d+$)");
			if (!match.Success)
			{
				return input;
			}

			// With one group and one match there is a single capture, so this takes the whole
			// trailing run of digits. A run too large for a long makes long.Parse throw.
			string numberUsedInIncrement = match.Captures[match.Captures.Count - 1].Value;
			long transactionNumber = long.Parse(numberUsedInIncrement, NumberStyles.Integer, CultureInfo.InvariantCulture);
			++transactionNumber;

			// Strips the old digits and appends the new value, padded to the old width. For
			// example, "INV-0099" becomes "INV-0100", and "INV-999" grows to "INV-1000" because
			// padding never truncates.
			return Regex.Replace(trimmedNumber, @"\d+$", string.Empty)
				+ transactionNumber.ToString(CultureInfo.InvariantCulture).PadLeft(numberUsedInIncrement.Length, '0');
		}

		protected void OnPropertyChanged(string name)
		{
			// Reading the delegate once into a local means a handler removed on another thread
			// after the null check cannot lead to a call on null.
			var handler = Volatile.Read(ref this.PropertyChanged);
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
