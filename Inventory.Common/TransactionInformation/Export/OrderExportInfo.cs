/*
 * Immutable value holding a customer name, customer number and company name; Equals, the == and !=
 * operators and GetHashCode all compare or combine the same three fields, so equal values hash
 * alike.
 */
using System;

namespace Inventory.Common.TransactionInformation.Export {

  public struct OrderExportInfo : IEquatable<OrderExportInfo> {

    public readonly string CustomerName;
    public readonly string CustomerNumber;
    public readonly string CompanyName;

    public OrderExportInfo(string customerName, string customerNumber, string companyName) {

      CustomerName = customerName;
      CustomerNumber = customerNumber;
      CompanyName = companyName;
    }

    #region Equatable Support
    public override bool Equals(object obj) {
      // Null and boxed values of any other type give false; a boxed OrderExportInfo is unboxed and
      // passed to the typed overload.
      return obj is OrderExportInfo && Equals((OrderExportInfo)obj);
    }

    public bool Equals(OrderExportInfo other) {
      return
        CustomerName == other.CustomerName &&
        CustomerNumber == other.CustomerNumber &&
        CompanyName == other.CompanyName;
    }

    public override int GetHashCode() {
      var hash = 19;
      // Null fields add nothing to the base of 19, and each non-null field adds 23 times its
      // string hash.
      if (CustomerName != null) { hash += 23 * CustomerName.GetHashCode(); }
      if (CustomerNumber != null) { hash += 23 * CustomerNumber.GetHashCode(); }
      if (CompanyName != null) { hash += 23 * CompanyName.GetHashCode(); }
      return hash;
    }

		public static bool operator ==(OrderExportInfo lhs, OrderExportInfo rhs) {
			return lhs.Equals(rhs);
		}

		public static bool operator !=(OrderExportInfo lhs, OrderExportInfo rhs) {
			return !(lhs == rhs);
		}
    #endregion
  }
}
