/*
 * Shows customer search results one page at a time in a data grid, with the view model holding the
 * searcher and the state of the page labels. The constructor copies the model's values into the
 * labels and grid once, and Model_PropertyChanged then keeps them in step each time a search,
 * clear or page step calls UpdateSearchProperties. When saved customer data changes, the search
 * inputs are reset, and the control then either pages to the added or visible updated customer and
 * selects its row, or runs a default search. Changing the selection rebuilds context submenus that
 * copy contact details to the clipboard, and an exact number match raises
 * ExactNumberSearchSuccessful.
 */
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Program.Controls.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Interaction logic for CustomersControl.xaml
    /// </summary>
    public partial class CustomersControl : UserControl
    {
        #region Fields
        /// <summary>
        /// Created in the constructor; every search, clear or page step goes through its Searcher
        /// and then calls UpdateSearchProperties so the labels follow.
        /// </summary>
        CustomersControlViewModel _model;
        #endregion

        #region Events
        /// <summary>Required by user interface to function.</summary>
        public static readonly DependencyProperty SelectedCustomerProperty = DependencyProperty.Register(
            "SelectedCustomer",
            typeof(Customer),
            typeof(CustomersControl),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = true }
        );

        /// <summary>Occurs when an exact search for a customer number is successful.</summary>
        public event EventHandler<CustomerSearchEventArgs> ExactNumberSearchSuccessful;
        #endregion

        public CustomersControl()
        {
            InitializeComponent();

            _model = new CustomersControlViewModel();
            // ItemsSource is assigned only here; no handler in this control reassigns it after a
            // new search or page step.
            CustomersDataGrid.ItemsSource = _model.Searcher.CurrentPage;
            // These values are copied by hand because the PropertyChanged subscription below does
            // not exist yet; afterwards only Model_PropertyChanged updates them.
            PageIndicatorLabel.Content = _model.PageIndicatorText;
            PreviousLabel.Visibility = _model.PreviousPageVisibility;
            NextLabel.Visibility = _model.NextPageVisibility;
            noResultsLabel.Visibility = _model.NoSearchResultsLabelVisibility;
            CustomersDataGrid.Visibility = _model.CustomersGridVisibility;
            // Subscribing before UpdateSearchProperties lets the changes it raises reach the
            // labels and grid.
            _model.PropertyChanged += Model_PropertyChanged;
            _model.UpdateSearchProperties();

            (_model.Searcher as CustomerSearcher).CustomerPersistence.CustomerChangedNotifier.PersistenceChanged += (sender, e) =>
            {
                // Clears the inputs so the search box does not show criteria that no longer match
                // the results shown after the change.
                ResetSearchControls();

                // Only adds, and updates that leave the customer visible, jump to that customer;
                // every other change falls through to the default search below.
                if (e.RepresentsAdd || (e.RepresentsUpdate && !e.NewData.IsHidden))
                {
                    (_model.Searcher as CustomerSearcher).PageWithCustomer(e.NewData.Id);
                    // PageWithCustomer moves the searcher to the page holding the customer, so the
                    // page label and arrows are refreshed here.
                    _model.UpdateSearchProperties();

                    // Highlight the customer's row in the results grid.
                    foreach (var customer in CustomersDataGrid.Items)
                    {
                        // Every grid item is expected to be a Customer; the result of the cast is
                        // dereferenced directly.
                        if ((customer as Customer).Id == e.NewData.Id)
                        {
                            // The first row with a matching Id is selected and the loop stops, so
                            // only one row is highlighted.
                            CustomersDataGrid.SelectedItem = customer;
                            break;
                        }
                    }
                    // Returning here skips the default search below, which would otherwise replace
                    // the page just shown.
                    return;
                }

                // Default options carry no search text, so this shows the unfiltered first
                // results.
                _model.Searcher.NewSearch(CustomerSearchOptions.DefaultFrom(PersistenceContainer.Options.GetPrimaryProgramOptions()));
                _model.UpdateSearchProperties();
            };
        }

        /// <summary>
        /// Each property name updates exactly one element; any name not listed is ignored.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PageIndicatorText":
                    PageIndicatorLabel.Content = _model.PageIndicatorText;
                    break;
                case "PreviousPageVisibility":
                    PreviousLabel.Visibility = _model.PreviousPageVisibility;
                    break;
                case "NextPageVisibility":
                    NextLabel.Visibility = _model.NextPageVisibility;
                    break;
                case "NoSearchResultsLabelVisibility":
                    noResultsLabel.Visibility = _model.NoSearchResultsLabelVisibility;
                    break;
                case "CustomersGridVisibility":
                    CustomersDataGrid.Visibility = _model.CustomersGridVisibility;
                    break;
                default:
                    break;
            }
        }

        /// <summary>Provides access to the data grid contained in the control.</summary>
        public DataGrid CustomerGrid
        { get { return CustomersDataGrid; } }

        /// <summary>Gets or sets the selected customer in the control.</summary>
        public Customer SelectedCustomer
        {
            // Returns null when nothing is set or the stored value is not a Customer.
            get { return GetValue(SelectedCustomerProperty) as Customer; }
            set { SetValue(SelectedCustomerProperty, value); }
        }

        /// <summary>Allows access to the Edit menu item in the grid's context menu.</summary>
        public MenuItem EditContextMenuItem
        { get { return editMenuItem; } }

        /// <summary>Gets or sets whether the Edit menu item is shown in the grid's context menu.</summary>
        public bool ShowEditContextMenuItem
        {
            // Both Hidden and Collapsed read as not shown.
            get { return editMenuItem.Visibility == Visibility.Visible; }
            set
            {
                // Collapsed rather than Hidden, so the hidden item takes no space in the menu.
                if (value)
                    editMenuItem.Visibility = Visibility.Visible;
                else
                    editMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Allows access to the Transactions menu item in the grid's context menu.</summary>
        public MenuItem TransactionsMenuItem
        { get { return transactionsMenuItem; } }

        /// <summary>Gets or sets whether the Transactions menu item is shown in the grid's context menu.</summary>
        public bool ShowTransactionsMenuItem
        {
            get { return transactionsMenuItem.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                    transactionsMenuItem.Visibility = Visibility.Visible;
                else
                    transactionsMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        #region Search Handling
        /// <summary>Gets the search criterion represented by the value in the GUI's radio buttons.</summary>
        CustomerSearchBy SearchBy
        {
            get
            {
                // IsChecked is nullable; a null (indeterminate) state counts as unchecked.
                if (PhoneNumberRadioButton.IsChecked != null && (bool)PhoneNumberRadioButton.IsChecked)
                    return CustomerSearchBy.PhoneNumber;
                // Any state other than a checked phone button searches by name or number.
                return CustomerSearchBy.NameOrNumber;
            }
        }

        /// <summary>Called when the user clicks the main search button. Carries out the search.</summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Starting from the program defaults means any option this form does not set keeps its
            // program-wide value.
            var options = CustomerSearchOptions.DefaultFrom(PersistenceContainer.Options.GetPrimaryProgramOptions());
            options.SearchText = SearchTextBox.Text;
            options.SearchBy = SearchBy;
            // An indeterminate checkbox is treated as unchecked.
            options.ShowHidden = showHiddenCheckbox.IsChecked.GetValueOrDefault();

            // Stored on the model before searching, because the exact-match test below reads the
            // text back from it.
            _model.SearchOptions = options;
            _model.Searcher.NewSearch(options);
            _model.UpdateSearchProperties();

            // Example: searching "1001" that returns one customer on one page, with Number exactly
            // "1001", raises the event; two results, a second page, or a Number of "10010" does
            // not. The comparison is exact string equality.
            if (!string.IsNullOrWhiteSpace(_model.SearchOptions.SearchText)
                && _model.Searcher.CurrentPage.Count == 1
                && _model.Searcher.CurrentTotalNumberOfPages == 1
                && _model.Searcher.CurrentPage.First().Number == _model.SearchOptions.SearchText)
            {
                OnExactNumberSearchSuccessful(_model.Searcher.CurrentPage.First());
            }
        }

        /// <summary>Clears the search controls' state and updates the grid to show all items.</summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Inputs are reset first so they agree with the unfiltered default search that
            // follows.
            ResetSearchControls();
            _model.Searcher.NewSearch(CustomerSearchOptions.DefaultFrom(PersistenceContainer.Options.GetPrimaryProgramOptions()));
            _model.UpdateSearchProperties();
        }

        /// <summary>Responds to a click on the "previous" hyperlink by fetching the previous page of search results, if any.</summary>
        private void PrevHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // UpdateSearchProperties afterwards refreshes the page text and the previous/next
            // visibility for the new position.
            _model.Searcher.GoToPreviousPage();
            _model.UpdateSearchProperties();
        }

        /// <summary>Responds to a click on the "next" hyperlink by fetching the next page of search results, if any.</summary>
        private void NextHyperlink_Click(object sender, RoutedEventArgs e)
        {
            _model.Searcher.GoToNextPage();
            _model.UpdateSearchProperties();
        }

        /// <summary>Copies the selected customer's name to the clipboard.</summary>
        private void NameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing and the clipboard is left as it was.
            var customer = CustomersDataGrid.SelectedItem as Customer;
            if (customer == null)
                return;
            Clipboard.SetText(customer.Name);
        }

        /// <summary>Responds to selection change by populating menu items with the new customer's contact data.</summary>
        private void CustomersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Submenus are emptied before the null check, so deselecting leaves them empty while
            // their enabled state stays as it was.
            EmailMenuItem.Items.Clear();
            PhoneMenuItem.Items.Clear();
            AddressMenuItem.Items.Clear();

            // Reads the SelectedCustomer dependency property, not the grid's SelectedItem.
            var customer = SelectedCustomer;
            if (customer == null)
                return;

            if (customer.EmailAddresses != null && customer.EmailAddresses.Count > 0)
            {
                EmailMenuItem.IsEnabled = true;
                foreach (var email in customer.EmailAddresses)
                {
                    string header = string.IsNullOrWhiteSpace(email.Description)
                                    ? email.Email
                                    : email.Description + " - " + email.Email;
                    // Each closure captures its own string, so every menu item copies its own
                    // email.
                    string emailText = email.Email;
                    MenuItem item = new MenuItem { Header = header };
                    // Only the email is copied, never the description.
                    item.Click += (clickSender, clickE) => { Clipboard.SetText(emailText); };
                    EmailMenuItem.Items.Add(item);
                }
            }
            else
            {
                // An empty or null list disables the submenu rather than showing it empty.
                EmailMenuItem.IsEnabled = false;
            }

            if (customer.PhoneNumbers != null && customer.PhoneNumbers.Count > 0)
            {
                PhoneMenuItem.IsEnabled = true;
                foreach (var phone in customer.PhoneNumbers)
                {
                    string header = string.IsNullOrWhiteSpace(phone.Description)
                                    ? phone.PhoneNumber
                                    : phone.Description + " - " + phone.PhoneNumber;
                    // Captured per item in the same way as emailText.
                    string phoneText = phone.PhoneNumber;
                    MenuItem item = new MenuItem { Header = header };
                    item.Click += (clickSender, clickE) => { Clipboard.SetText(phoneText); };
                    PhoneMenuItem.Items.Add(item);
                }
            }
            else
            {
                PhoneMenuItem.IsEnabled = false;
            }

            // Any() is used here where the other lists check Count; both treat an empty list as no
            // data.
            if (customer.Addresses != null && customer.Addresses.Any())
            {
                AddressMenuItem.IsEnabled = true;
                foreach (var address in customer.Addresses)
                {
                    string addressText = "";
                    // A null or empty country uses the four-part template without a country.
                    if (string.IsNullOrEmpty(address.Country))
                    {
                        // Example: "1 Main St", "Springfield", "IL", "62701" becomes "1 Main St",
                        // a line break, then "Springfield, IL 62701".
                        string addressTemplate = "{0}" + Environment.NewLine + "{1}, {2} {3}";
                        addressText = string.Format(CultureInfo.InvariantCulture, addressTemplate, address.StreetAddress, address.City, address.Entity, address.PostalCode);
                    }
                    else
                    {
                        // With a country the second line becomes, for example, "Springfield, IL,
                        // USA 62701".
                        string addressTemplate = "{0}" + Environment.NewLine + "{1}, {2}, {3} {4}";
                        addressText = string.Format(CultureInfo.InvariantCulture, addressTemplate, address.StreetAddress, address.City, address.Entity, address.Country, address.PostalCode);
                    }

                    string header = string.IsNullOrWhiteSpace(address.Description)
                                    ? addressText
                                    : address.Description + " " + addressText;
                    // The header is flattened to one line, while the clipboard text below keeps
                    // the line break.
                    header = header.Replace(Environment.NewLine, " ");

                    MenuItem item = new MenuItem { Header = header };
                    // Copies the formatted address without its description.
                    item.Click += (clickSender, clickE) => { Clipboard.SetText(addressText); };
                    AddressMenuItem.Items.Add(item);
                }
            }
            else
            {
                AddressMenuItem.IsEnabled = false;
            }
        }
        #endregion

        #region Utilities
        /// <summary>Resets the state and contents of the controls in the control's search controls.</summary>
        private void ResetSearchControls()
        {
            // Called by the Clear button and the persistence-change handler to return the inputs
            // to their default state.
            SearchTextBox.Text = "";
            NameRadioButton.IsChecked = true;
            showHiddenCheckbox.IsChecked = false;
        }

        /// <summary>Raises the ExactNumberSearchSuccessful event.</summary>
        private void OnExactNumberSearchSuccessful(Customer c)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null invocation.
            var handler = ExactNumberSearchSuccessful;
            if (handler != null)
                handler(this, new CustomerSearchEventArgs(c));
        }
        #endregion
    }
}
