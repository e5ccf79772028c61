/*
 * Declares a stateful pager: NewSearch takes options and returns items, GoToNextPage and
 * GoToPreviousPage move between pages, and page state is exposed as properties on an
 * INotifyPropertyChanged interface.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Inventory.Common
{
    public interface IPaginatedSearcher<TSearchOptions, TSearchItem> : INotifyPropertyChanged
    {
        ICollection<TSearchItem> NewSearch(TSearchOptions options);
        void GoToNextPage();
        void GoToPreviousPage();

        IOptionsPersistence OptionsPersistence { get; }

        /// Reactive
        bool HasNextPage { get; }
        bool HasPreviousPage { get; }
        long CurrentPageNumber { get; }
        long CurrentTotalNumberOfPages { get; }
        TSearchOptions CurrentOptions { get; }
        ObservableCollection<TSearchItem> CurrentPage { get; }
    }
}
