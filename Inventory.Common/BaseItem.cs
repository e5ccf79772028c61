using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading;

namespace Inventory.Common
{
	/// <summary>
	/// What inventory items and order lines share: identity, name, number, category and a unit
	/// price that each subclass keeps in its own way.
	/// </summary>
	public abstract class BaseItem : BaseDataErrorInfo, INotifyPropertyChanged, IModel
	{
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

		private string _name;
		[Display(Name = "BaseItem_Name", ResourceType = typeof(Resources.NameResources))]
		[Required(ErrorMessageResourceName = "NameRequired", ErrorMessageResourceType = typeof(Resources.ErrorResources))]
		public string Name
		{
			get { return _name; }
			set
			{
				if (!string.Equals(_name, value, StringComparison.Ordinal))
				{
					_name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}

		private string _number;
		[Display(Name = "BaseItem_Number", ResourceType = typeof(Resources.NameResources))]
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

		private ItemCategory _category;
		[Display(Name = "BaseItem_Category", ResourceType = typeof(Resources.NameResources))]
		public ItemCategory Category
		{
			get { return _category; }
			set
			{
				if (_category != value)
				{
					_category = value;
					this.OnPropertyChanged("Category");
				}
			}
		}

		[Display(Name = "BaseItem_UnitPrice", ResourceType = typeof(Resources.NameResources))]
		public abstract decimal UnitPrice { get; set; }

		/// <summary>
		/// Lets a caller announce a change to a property whose value it derived itself.
		/// </summary>
		public void TriggerPropertyChanged(string name)
		{
			this.OnPropertyChanged(name);
		}

		protected void OnPropertyChanged(string name)
		{
			var handler = Volatile.Read(ref this.PropertyChanged);
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
