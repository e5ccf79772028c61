/*
 * Lists transactions through a view model and a search control, either for everyone or for a given
 * customer. Both constructors share Setup, which builds the components and view model and points
 * the control's edit menu item at the model's ViewSelectedTransaction command. Double-clicking the
 * control runs that same command through a handler that is attached on load and detached on
 * unload.
 */
using System.Windows;
using System.Windows.Input;
using Inventory.Common.CustomerInformation;
using Inventory.Program.Controls;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;

namespace Inventory.Program
{
   // Interaction logic for TransactionsPage.xaml
   public partial class TransactionsPage : BasePage
   {
      private TransactionsViewModel _model;

      public TransactionsPage()
      {
         Setup();
      }

      public TransactionsPage(Customer customer)
      {
         // Setup must run first, because it creates TransactionsSearchControl through
         // InitializeComponent and assigns _model, and both are used below.
         Setup();

         TransactionsSearchControl.Customer = customer;
         _model.CustomerLinkVisibility = Visibility.Hidden;
      }

      private void Setup()
      {
         InitializeComponent();

         _model = new TransactionsViewModel(new PageNavigationService(this));
         DataContext = _model;

         // Wire up the model to support this page - rather try to blend the command layers...
         TransactionsSearchControl.EditMenuItem.Command = _model.ViewSelectedTransaction;
      }

      private void BasePage_Loaded(object sender, RoutedEventArgs e)
      {
         TransactionsSearchControl.PreviewMouseDoubleClick += TransactionsSearchControl_PreviewMouseDoubleClick;
      }

      private void BasePage_Unloaded(object sender, RoutedEventArgs e)
      {
         TransactionsSearchControl.PreviewMouseDoubleClick -= TransactionsSearchControl_PreviewMouseDoubleClick;
      }

      private void GoBackLink_Click(object sender, RoutedEventArgs e)
      {
         if (NavigationService.CanGoBack)
         {
            NavigationService.GoBack();
         }
      }

      private void TransactionsSearchControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // The CanExecute check means a double-click that the command cannot accept simply does
         // nothing.
         if (_model.ViewSelectedTransaction.CanExecute(null))
         {
            _model.ViewSelectedTransaction.Execute(null);
         }
      }
   }
}
