using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Inventory.Common
{
	/// <summary>
	/// Keeps one page of results in CurrentPage and rebuilds it from CurrentPageBase whenever the
	/// page number changes.
	/// </summary>
	public abstract class BaseSearcher<TSearchOptions, TSearchItem> : INotifyPropertyChanged,IPaginatedSearcher<TSearchOptions,TSearchItem>
	{
		private long _currentPageNumber;
		private long _currentTotalNumberOfPages;
		private TSearchOptions _currentOptions;

		protected BaseSearcher(IOptionsPersistence optionsPersistence)
		{
			this.OptionsPersistence = optionsPersistence;
			this.CurrentPage = new ObservableCollection<TSearchItem>();
		}

		public IOptionsPersistence OptionsPersistence { get; private set; }
		
		public abstract ICollection<TSearchItem> CurrentPageBase { get; }
		public ObservableCollection<TSearchItem> CurrentPage { get; private set; }
		protected abstract long TotalNumberOfPages(TSearchOptions options);
		
		public ICollection<TSearchItem> NewSearch(TSearchOptions options)
		{
			// Options and total are set before PageChange, so CurrentPageBase can read the new
			// options when the first page is filled.
			this.CurrentOptions = options;
			// If the number was already zero the setter does nothing, so PageChange runs once more
			// below to refill the page.
			this.CurrentPageNumber = 0;
			this.CurrentTotalNumberOfPages = this.TotalNumberOfPages(options);
			this.PageChange();
			return this.CurrentPage;
		}

		public bool HasNextPage
		{
			get
			{
				// If zero (no results), never next page
				if (_currentTotalNumberOfPages == 0) return false;
				// Page numbers start at zero, so the last page is total minus one; with 3 pages,
				// page 2 has no next page.
				return !(_currentPageNumber + 1 == _currentTotalNumberOfPages);
			}
		}

		public void GoToNextPage()
		{
			if (!this.HasNextPage) return;
			// The field is changed directly so that PageChange is called only once.
			_currentPageNumber += 1;
			this.PageChange();
		}

		public void GoToPreviousPage()
		{
			if (!this.HasPreviousPage) return;
			_currentPageNumber -= 1;
			this.PageChange();
		}

		public bool HasPreviousPage
		{
			get
			{
				// If zero (being no results or at the front of results), never previous page
				return _currentPageNumber != 0;
			}
		}

		/// <summary>
		/// This property is public to allow data binding but SHOULD NOT SET TO BE SEEN AND USED BY THE CONSUMER
		/// </summary>
		public long CurrentPageNumber
		{
			get { return _currentPageNumber; }
			protected set
			{
				if (_currentPageNumber != value)
				{
					_currentPageNumber = value;
					// Raises the CurrentPageNumber change and reloads the visible page.
					this.PageChange();
				}
			}
		}

		/// <summary>
		/// This property is public to allow data binding but SHOULD NOT SET TO BE SEEN AND USED BY THE CONSUMER
		/// </summary>
		public long CurrentTotalNumberOfPages
		{
			get { return _currentTotalNumberOfPages; }
			protected set
			{
				if (_currentTotalNumberOfPages != value)
				{
					_currentTotalNumberOfPages = value;
					this.OnPropertyChanged("CurrentTotalNumberOfPages");
				}
			}
		}
		
		/// <summary>
		/// This property is public to allow data binding but SHOULD NOT SET TO BE SEEN AND USED BY THE CONSUMER
		/// </summary>
		public TSearchOptions CurrentOptions
		{
			get { return _currentOptions; }
			protected set
			{
				if (!object.Equals(_currentOptions, value))
				{
					_currentOptions = value;
					this.OnPropertyChanged("CurrentOptions");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			var handler = this.PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void PageChange()
		{
			this.OnPropertyChanged("CurrentPageNumber");
			// The same collection instance is cleared and refilled, so bindings to CurrentPage
			// stay attached.
			this.CurrentPage.Clear();
			foreach (var item in this.CurrentPageBase)
			{
				this.CurrentPage.Add(item);
			}
		}
	}
}
