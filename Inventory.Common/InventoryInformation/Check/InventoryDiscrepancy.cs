using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.InventoryInformation.Check {
	/// <summary>
	/// Represents the disparity between an inventory quantity, and an entered quantity.
	/// </summary>
	public sealed class InventoryDiscrepancy : BaseDataErrorInfo, INotifyPropertyChanged, IEquatable<InventoryDiscrepancy> {
		/// <summary>
		/// Initializes a new instance of the <see cref="InventoryDiscrepancy"/> class.
		/// </summary>
		/// <param name="item">The item that was entered.</param>
		/// <param name="enteredQuantity">The entered quantity.</param>
		public InventoryDiscrepancy(InventoryItem item, long enteredQuantity) {
			Id = item.Id;
			Name = item.Name;
			Number = item.Number;
			InventoryQuantity = item.InventoryQuantity;
			EnteredQuantity = enteredQuantity;
			// Only a count above the stored quantity gets a prefilled replacement. A lower or
			// equal count leaves it null. Example: stored 10, counted 12 gives 12; counted 7
			// leaves null. No handler can be attached yet, so no change event is raised here.
			if(EnteredQuantity > InventoryQuantity) {
				ReplacementQuantity = EnteredQuantity;
			}
		}

		private long? _replacementQuantity;

		/// <summary>
		/// The inventory id.
		/// </summary>
		public long Id { get; private set; }

		/// <summary>
		/// The item name.
		/// </summary>
		[Required]
		public string Name { get; private set; }

		/// <summary>
		/// The item number.
		/// </summary>
		public string Number { get; private set; }

		/// <summary>
		/// The quantity in the inventory database.
		/// </summary>
		public long InventoryQuantity { get; private set; }

		/// <summary>
		/// The quantity that was entered when checking inventory.
		/// </summary>
		public long EnteredQuantity { get; private set; }

		/// <summary>
		/// If there is a discrepancy, the correct quantity.  If there is no discrepancy, this will be <c>null</c>.
		/// </summary>
		[Required]
		public long? ReplacementQuantity {
			get { return _replacementQuantity; }
			set {
				// Nullable comparison treats null and a value as different, so going from null to
				// 5 raises the event and assigning the same value raises nothing.
				if(_replacementQuantity != value) {
					_replacementQuantity = value;
					OnPropertyChanged("ReplacementQuantity");
				}
			}
		}

		/// <summary>
		/// How <see cref="DiscrepancySeverity"/> of this discrepancy.
		/// </summary>
		public DiscrepancySeverity Severity {
			get {
				// A count below the stored quantity means stock is missing and rates High. An
				// equal or higher count rates Low. Example: stored 10, counted 7 is High; counted
				// 10 or 12 is Low.
				if(InventoryQuantity > EnteredQuantity) {
					return DiscrepancySeverity.High;
				}
				return DiscrepancySeverity.Low;
			}
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj) {
			return Equals(obj as InventoryDiscrepancy);
		}

		/// <summary>
		/// Determines whether the specified <see cref="InventoryDiscrepancy"/> is equal to the current <see cref="InventoryDiscrepancy"/>.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the specified <see cref="InventoryDiscrepancy"/> is equal to the current <see cref="InventoryDiscrepancy"/>; otherwise, <c>false</c>.
		/// </returns>
		/// <param name="other">The <see cref="InventoryDiscrepancy"/> to compare with the current <see cref="InventoryDiscrepancy"/>.</param>
		public bool Equals(InventoryDiscrepancy other) {
			if(other == null) {
				return false;
			}
			// ReplacementQuantity is settable and takes part in equality and the hash, so editing
			// it changes both while the instance may sit in a hashed collection.
			return
			   Id == other.Id &&
			   Name == other.Name &&
			   Number == other.Number &&
			   InventoryQuantity == other.InventoryQuantity &&
			   EnteredQuantity == other.EnteredQuantity &&
			   ReplacementQuantity == other.ReplacementQuantity;
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="InventoryDiscrepancy"/>.
		/// </returns>
		public override int GetHashCode() {
			// Arithmetic wraps on overflow in the default unchecked context. Null strings and a
			// null replacement are skipped rather than hashed.
			int hash = 19;
			hash = hash * 23 + Id.GetHashCode();
			hash = hash * 23 + InventoryQuantity.GetHashCode();
			hash = hash * 23 + EnteredQuantity.GetHashCode();
			if(Name != null) hash = hash * 23 + Name.GetHashCode();
			if(Number != null) hash = hash * 23 + Number.GetHashCode();
			if(ReplacementQuantity.HasValue)
				hash = hash * 23 + ReplacementQuantity.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Implements the == operator.
		/// </summary>
		public static bool operator ==(InventoryDiscrepancy lhs, InventoryDiscrepancy rhs) {
			// ReferenceEquals avoids recursing into this operator, and two nulls compare equal.
			if(ReferenceEquals(lhs, rhs)) {
				return true;
			}

			if(ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) {
				return false;
			}

			return lhs.Equals(rhs);
		}

		/// <summary>
		/// Implements the != operator.
		/// </summary>
		public static bool operator !=(InventoryDiscrepancy lhs, InventoryDiscrepancy rhs) {
			return !(lhs == rhs);
		}

		private void OnPropertyChanged(string name) {
			if(PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
