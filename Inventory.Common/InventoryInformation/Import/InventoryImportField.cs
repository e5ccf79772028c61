using System;

namespace Inventory.Common.InventoryInformation.Import {
	/// <summary>
	/// Represents a field that data is parsed into.
	/// </summary>
	public struct InventoryImportField : IEquatable<InventoryImportField> {
		/// <summary>
		/// Initializes a new instance of the <see cref="InventoryImportField" /> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public InventoryImportField(string name) {
			Name = name;
		}

		/// <summary>
		/// Gets the name of this field.
		/// </summary>
		public readonly string Name;

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj) {
			// The type test rejects null and other types before unboxing.
			return obj is InventoryImportField && Equals((InventoryImportField)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref="InventoryImportField" /> is equal to the current <see cref="InventoryImportField" />.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the specified <see cref="InventoryImportField" /> is equal to the current <see cref="InventoryImportField" />; otherwise, <c>false</c>.
		/// </returns>
		/// <param name="other">The <see cref="InventoryImportField" /> to compare with the current <see cref="InventoryImportField" />.</param>
		public bool Equals(InventoryImportField other) {
			// String equality is ordinal and case-sensitive, and two null names compare equal.
			return Name == other.Name;
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="InventoryImportField" />.
		/// </returns>
		public override int GetHashCode() {
			// Throws NullReferenceException when Name is null, as in
			// default(InventoryImportField).
			return Name.GetHashCode();
		}

		/// <summary>
		/// Implements the == operator.
		/// </summary>
		public static bool operator ==(InventoryImportField lhs, InventoryImportField rhs) {
			// A struct cannot be null, so no null check is needed.
			return lhs.Equals(rhs);
		}

		/// <summary>
		/// Implements the != operator.
		/// </summary>
		public static bool operator !=(InventoryImportField lhs, InventoryImportField rhs) {
			return !(lhs == rhs);
		}
	}
}
