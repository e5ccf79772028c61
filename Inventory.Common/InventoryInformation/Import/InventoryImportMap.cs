using System.Reflection;
using System.ComponentModel;
using System.Threading;

namespace Inventory.Common.InventoryInformation.Import {
	/// <summary>
	/// A map used to translate one or more imported fields into a property.
	/// </summary>
	public sealed class InventoryImportMap : INotifyPropertyChanged {
		private string _fieldName;
		private PropertyInfo _propertyToMapTo;

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the name of the field to use when mapping.
		/// </summary>
		public string FieldName {
			get { return _fieldName; }
			set {
				// Strings compare by value, so assigning equal text raises no event.
				if(_fieldName != value) {
					_fieldName = value;
					OnPropertyChanged("FieldName");
				}
			}
		}

		/// <summary>
		/// Gets or sets the property to map to.
		/// </summary>
		public PropertyInfo PropertyToMapTo {
			get { return _propertyToMapTo; }
			set {
				if(_propertyToMapTo != value) {
					_propertyToMapTo = value;
					OnPropertyChanged("PropertyToMapTo");
				}
			}
		}

		private void OnPropertyChanged(string name) {
			// Reading the handler once means an unsubscribe on another thread between the check
			// and the call cannot leave it null.
			PropertyChangedEventHandler handler = Volatile.Read(ref PropertyChanged);
			if(handler != null) {
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
