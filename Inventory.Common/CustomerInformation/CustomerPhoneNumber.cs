using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Inventory.Common.CustomerInformation
{
	/// <summary>
	/// One phone number of a customer. The raw text is stored as typed, and normalization happens
	/// only when it is read.
	/// </summary>
	public sealed class CustomerPhoneNumber : CustomerData, IEquatable<CustomerPhoneNumber>
	{
		private string _phoneNumber;

		public CustomerPhoneNumber()
		{ }

		[Required(ErrorMessageResourceName = "PhoneNumberRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		[Display(Name = "PhoneNumber_PhoneNumber", ResourceType = typeof(Resources.NameResources))]
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { _phoneNumber = value; }
		}

		public string NormalizedPhoneNumber
		{
			// Recomputed on every read using the full pattern only. A number not yet set reads as
			// null.
			get { return _phoneNumber == null ? null : NormalizePhoneNumber(_phoneNumber); }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CustomerPhoneNumber);
		}

		public bool Equals(CustomerPhoneNumber other)
		{
			if (other == null)
			{
				return false;
			}

			return
			(
				Id == other.Id &&
				String.Equals(_phoneNumber, other._phoneNumber, StringComparison.Ordinal) &&
				String.Equals(Description, other.Description, StringComparison.Ordinal)
			);
		}

		public override int GetHashCode()
		{
			return unchecked ( 19 * 23 + Id.GetHashCode() );
		}

		public static bool operator ==(CustomerPhoneNumber lhs, CustomerPhoneNumber rhs)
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

		public static bool operator !=(CustomerPhoneNumber lhs, CustomerPhoneNumber rhs)
		{
			return !(lhs == rhs);
		}

		public override string ToString()
		{
			return String.Format(
				CultureInfo.CurrentCulture,
				"[CustomerPhoneNumber Id={0}, PhoneNumber={1}, Description={2}]",
				Id, _phoneNumber, Description);
		}

		public CustomerPhoneNumber Copy()
		{
			return new CustomerPhoneNumber
			{
				Id = Id,
				PhoneNumber = _phoneNumber,
				Description = Description,
			};
		}

		public override CustomerData CopyData()
		{
			return Copy();
		}

    /// <summary>
    /// Needs three digits followed by four digits. The prefix and area code are lazy, so they are
    /// filled only when the digits cannot be matched without them.
    /// </summary>
    private static readonly Regex FullMatchRegex = new Regex(@"^(.*?)??\W*?(\d{3})??\W*?(\d{3})\W*?(\d{4})");
    /// <summary>
    /// Needs only three digits, so it can match text that the full pattern rejects.
    /// </summary>
    private static readonly Regex PartialMatchRegex = new Regex(@"^(.*?)??\W*(\d{3})?\W*?(\d{3})\W*");

		/// <summary>
		/// Normalizes a given <see cref="String"/> filling all missing elements.  If the phone number specified cannot be processed it will be left as is.
		/// </summary>
		/// <param name="input">An unformatted Phone Number.</param>
		/// <returns>A normalized phone number if possible.</returns>
		public static string NormalizePhoneNumber(string input)
		{
			return NormalizePhoneNumber(input, false);
		}

		/// <summary>
		///   Normalizes a given <see cref="String" /> filling all missing elements. If the phone
		///   number specified cannot be processed it will be left as is.
		/// </summary>
		/// <param name="input">An unformatted Phone Number.</param>
		/// <param name="acceptPartialInput">
		///   Flag indicating if input should attempt to parse partial input in addition to
		///   completely normalized phone numbers. Partial input is accepted ONLY when there are no
		///   matches for the complete pattern.
		/// </param>
		/// <returns>A normalized phone number if possible.</returns>
		public static string NormalizePhoneNumber(string input, bool acceptPartialInput)
		{
			string countryCode = string.Empty;
			string areaCode = string.Empty;
			string exchangeCode = string.Empty;
			string localCode = string.Empty;
			string memo = string.Empty;

			// Example: "555-123-4567 ext 9" gives area 555, exchange 123, local 4567 and memo "
			// ext 9", so the output is "555-123-4567 ext 9".
			Match match = FullMatchRegex.Match(input);

			if (match.Success)
			{
				// Any non-digits are stripped from the leading text, so only digits can end up in
				// the country part.
				countryCode = Regex.Replace(match.Groups[1].Value, @"\D", "");
				areaCode = match.Groups[2].Value;
				exchangeCode = match.Groups[3].Value;
				localCode = match.Groups[4].Value;
				// The memo is whatever follows the four local digits, including leading spaces,
				// which are trimmed later.
				int memoStart = match.Groups[4].Index + 4;
				memo = input.Substring(memoStart);
			}
			else if (acceptPartialInput && PartialMatchRegex.IsMatch(input))
			{
				// Example: "123" with partial input accepted gives exchange 123 and no local part,
				// so the output is "123".
				Match partial = PartialMatchRegex.Match(input);
				countryCode = Regex.Replace(partial.Groups[1].Value, @"\D", "");
				areaCode = partial.Groups[2].Value;
				exchangeCode = partial.Groups[3].Value;
				int memoStart = partial.Groups[3].Index + 3;
				memo = input.Substring(memoStart);
			}
			else
			{
				// Input that matches neither pattern is returned unchanged rather than rejected.
				return input;
			}

			var output = new StringBuilder();
			if (!String.IsNullOrWhiteSpace(countryCode))
			{
				output.Append(countryCode).Append("-");
			}
			if (!String.IsNullOrWhiteSpace(areaCode))
			{
				output.Append(areaCode).Append("-");
			}
			output.Append(exchangeCode);
			// localCode is empty on the partial path, which skips the dash before the local part.
			if (!String.IsNullOrEmpty(localCode))
			{
				output.Append("-").Append(localCode);
			}
			if (!String.IsNullOrWhiteSpace(memo))
			{
				output.Append(" ").Append(memo.Trim()).ToString();
			}

			return output.ToString();
		}
	}
}
