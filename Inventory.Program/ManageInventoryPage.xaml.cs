using System.Windows;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;

namespace Inventory.Program
{
   /// <summary>
   /// Interaction logic for ManageInventoryPage.xaml
   /// </summary>
   public partial class ManageInventoryPage : BasePage
   {
      private ManageInventoryViewModel _model;

      public ManageInventoryPage()
      {
         // Important ->> Need to Initialize before setting up resources and the DataContext because it has parts
         // that may need to be replaced on initializing.
         InitializeComponent();
         DataContext = _model = new ManageInventoryViewModel(new PageNavigationService(this));

         // Handle a page having been reloaded...
         Loaded += (sender, e) =>
         {
            _model.Refresh();

            // Checked in order: having no items takes priority over not tracking quantities, and
            // only one message shows.
            if (!_model.HasItems)
            {
               disabledLinkExplanation.Visibility = Visibility.Visible;
               disabledLinkExplanation.Content = InterfaceResources.ManageInventoryPage_NoItems;
            }
            else if (!_model.TrackingInventoryQuantities)
            {
               disabledLinkExplanation.Visibility = Visibility.Visible;
               disabledLinkExplanation.Content = InterfaceResources.ManageInventoryPage_NotTrackingQty;
            }
            else
            {
               // The label is hidden only when items exist and quantities are tracked.
               disabledLinkExplanation.Visibility = Visibility.Collapsed;
            }
         };
      }
   }
}
