/*
 * Shows the customer management page, bound to a view model that gets a navigation service for
 * this page. Its Loaded handler refreshes the model and then shows an explanation label only when
 * the model reports no customers.
 */
using System.Windows;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;

namespace Inventory.Program
{
   /// <summary>
   /// Interaction logic for ManageCustomersPage.xaml
   /// </summary>
   public partial class ManageCustomersPage : BasePage
   {
      private ManageCustomersViewModel _model;

      public ManageCustomersPage()
      {
         // Important ->> Need to Initialize before setting up resources
         InitializeComponent();
         DataContext = _model = new ManageCustomersViewModel(new PageNavigationService(this));
      }

      private void BasePage_Loaded(object sender, RoutedEventArgs e)
      {
         // Refresh runs before HasCustomers is read, so the label matches the current data.
         _model.Refresh();

         if (_model.HasCustomers)
         {
            disabledLinkExplanation.Visibility = Visibility.Collapsed;
         }
         else
         {
            disabledLinkExplanation.Visibility = Visibility.Visible;
            disabledLinkExplanation.Content = InterfaceResources.ManageCustomersPage_NoCustomers;
         }
      }
   }
}
