using Inventory.Common.CustomerInformation;
using System.Windows;

namespace Inventory.Program.Controls.ViewModel
{
    /// <summary>
    /// This is the view model for the customer search control.
    /// </summary>
    public sealed class CustomersControlViewModel : SearchControlViewModelBase<CustomerSearchOptions, Customer>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CustomersControlViewModel()
        {
        }

        private Visibility _noResultsVisibility;

        /// <summary>
        /// This property is used by the client UI to show a "no results" message.
        /// It is also responsible for affecting the visibility of the CustomersGridVisibility
        /// property. When no search results are found, it should be set to Visible. Otherwise
        /// it should be set to collapsed.
        /// </summary>
        public override Visibility NoSearchResultsLabelVisibility
        {
            get { return _noResultsVisibility; }
            set
            {
                // Raises CustomersGridVisibility too, since that value is derived from this field.
                if (_noResultsVisibility != value)
                {
                    _noResultsVisibility = value;
                    OnPropertyChanged("NoSearchResultsLabelVisibility");
                    OnPropertyChanged("CustomersGridVisibility");
                }
            }
        }

        /// <summary>
        /// Visibility of the customers grid. This is used by client UI to determine
        /// whether or not to show the customers grid. Implementation notes: this relies
        /// on NoSearchResultsLabelVisibility.
        /// </summary>
        public Visibility CustomersGridVisibility
        {
            get
            {
                // Grid and no-results label are always opposite: 'no results' visible means grid
                // collapsed.
                if (_noResultsVisibility == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
    }
}
