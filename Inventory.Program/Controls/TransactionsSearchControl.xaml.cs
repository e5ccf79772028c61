/*
 * Wraps a transaction summary grid and its search view model. It exposes the selected summary as a
 * two-way dependency property, the edit menu item and its visibility, and checks on the kind of
 * the selected row. Customer forwards to the view model, where setting it replaces the searcher
 * with one for that customer's Id and reloads the search options.
 */
using Inventory.Common.Extensions;
using Inventory.Program.Controls.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Interaction logic for TransactionsSearchControl.xaml
    /// </summary>
    public partial class TransactionsSearchControl : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding to SelectedSummary writes changes back without setting
        /// Mode in the markup.
        /// </summary>
        public static readonly DependencyProperty SelectedSummaryProperty
            = DependencyProperty.Register("SelectedSummary", typeof(Common.TransactionInformation.TransactionSummary), typeof(TransactionsSearchControl),
            new FrameworkPropertyMetadata(null) { BindsTwoWayByDefault = true });

        private TransactionsSearchViewModel _model;

        public TransactionsSearchControl()
        {
            // Created before InitializeComponent so that Model is already non-null while the
            // markup is built.
            _model = new TransactionsSearchViewModel();
            InitializeComponent();
        }

        public TransactionsSearchViewModel Model { get { return _model; } }

        public Common.TransactionInformation.TransactionSummary SelectedSummary
        {
            get { return GetValue(SelectedSummaryProperty) as Common.TransactionInformation.TransactionSummary; }
            set { SetValue(SelectedSummaryProperty, value); }
        }

        public MenuItem EditMenuItem { get { return editMenuItem; } }

        public bool ShowEditMenuItem
        {
            get { return editMenuItem.Visibility == Visibility.Visible; }
            set { editMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsOrderSelected
        {
            get
            {
                // Reads the grid's current row directly rather than SelectedSummary; the result is
                // false when nothing is selected or the row is not a TransactionSummary.
                var summary = InvoiceSummaryDataGrid.SelectedItem as Common.TransactionInformation.TransactionSummary;
                if (summary == null) { return false; }
                return summary.TransactionType == Common.TransactionInformation.TransactionType.Order;
            }
        }

        public bool IsPaymentSelected
        {
            get
            {
                var summary = InvoiceSummaryDataGrid.SelectedItem as Common.TransactionInformation.TransactionSummary;
                if (summary == null) { return false; }
                return summary.TransactionType == Common.TransactionInformation.TransactionType.Payment;
            }
        }

        public Common.CustomerInformation.Customer Customer
        {
            // When no customer has been set, the model returns a new Customer rather than null, so
            // callers get one with a default Id.
            get { return _model.Customer; }
            set { _model.Customer = value; }
        }

        /// <summary>
        /// Whenver the selection in the grid changes. This event is here because the grid has special private code around it
        /// that we don't want to mess up.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            // Handlers attach straight to the grid, so the sender is the grid and removal must
            // pass the same delegate.
            add { InvoiceSummaryDataGrid.SelectionChanged += value; }
            remove { InvoiceSummaryDataGrid.SelectionChanged -= value; }
        }
    }
}
