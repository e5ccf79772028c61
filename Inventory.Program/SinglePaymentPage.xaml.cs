using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;
using Inventory.Common.TransactionInformation;
using Inventory.UI;
using Inventory.Program.Resources;

namespace Inventory.Program
{
   /// <summary>
   /// Interaction logic for SinglePaymentPage.xaml
   /// </summary>
   public partial class SinglePaymentPage : BasePage, IValidatablePage
   {
      private SinglePaymentViewModel _model;

      public SinglePaymentPage()
      {
         // Important ->> Need to Initialize before setting up resources
         InitializeComponent();

         _model = SinglePaymentViewModel.NewModel(new PageNavigationService(this), this);
         DataContext = _model;
      }

      public SinglePaymentPage(long id)
      {
         // Important ->> Need to Initialize before setting up resources
         InitializeComponent();
         Title = InterfaceResources.SinglePaymentPage_TitleExisting;

         _model = SinglePaymentViewModel.ExistingModel(id, new PageNavigationService(this), this);
         DataContext = _model;
      }

      public SinglePaymentPage(Payment workInProgress)
      {
         // Important ->> Need to Initialize before setting up resources
         InitializeComponent();
         Title = InterfaceResources.SinglePaymentPage_TitleExisting;

         _model = SinglePaymentViewModel.FromWorkInProgress(workInProgress, new PageNavigationService(this), this);
         DataContext = _model;
      }

      public override bool WillLoseDataOnNavigate
      {
         get
         {
            return _model.WillLoseDataOnNavigate;
         }
         set
         {
            _model.WillLoseDataOnNavigate = value;
         }
      }

      public override bool SuppressNavigationWarning
      {
         get
         {
            return _model.SuppressNavigationWarning;
         }
         set
         {
           _model.SuppressNavigationWarning = value;
         }
      }

      public override bool SupportsCommand(string name)
      {
         // Only Save is offered on this page, not Print.
         return name == "Save";
      }

      public bool IsPageValid
      {
         get
         {
            // The page counts as valid only while the amount box has no binding validation errors.
            return !Validation.GetHasError(amountTextBox);
         }
      }

      private void BasePage_Loaded(object sender, RoutedEventArgs e)
      {
         // Id 0 is a new, unsaved payment, so there is nothing stored to compare against.
         if (_model.Payment.Id != 0)
         {
            System.DateTime lastSaveDate;
            try
            {
               // A missing timestamp becomes MinValue, so any stored time is never older than the
               // edited copy.
               lastSaveDate = PersistenceContainer.Transaction.GetTransactionLastModified(_model.Payment.Id).GetValueOrDefault(System.DateTime.MinValue);
            }
            catch (System.ArgumentException)
            {
               // If we don't find the transaction in question, it must have been
               // deleted while we weren't looking. Redirect to an error...
               WillLoseDataOnNavigate = false;
               ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
               return;
            }

            // A stored copy saved later than the one being edited means another save happened, so
            // editing this older copy would overwrite newer data.
            if (_model.Payment.LastModified.GetValueOrDefault(System.DateTime.MinValue) < lastSaveDate)
            {
               // If we find the transaction but this was an old version of it, we need to error...
               WillLoseDataOnNavigate = false;
               ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
               return;
            }
         }

         // Reset on each load so the warning applies again after coming back to this page.
         SuppressNavigationWarning = false;
         NavigationService.Navigating += NavigationService_Navigating;
         Application.Current.Exit += Current_Exit;
      }

      private void BasePage_Unloaded(object sender, RoutedEventArgs e)
      {
         // NavigationService can be null once the page has left the frame.
         if (NavigationService != null)
         {
            NavigationService.Navigating -= NavigationService_Navigating;
         }

         Application.Current.Exit -= Current_Exit;
      }

      private void Current_Exit(object sender, ExitEventArgs e)
      {
         // We are exiting "normally" so delete the work in progress persistent data if it is there...
         if (_model.Payment.Id != 0 && e.ApplicationExitCode == 0)
         {
            PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(_model.Payment.Id);
         }
      }

      private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
      {
         // Unsubscribed on the first navigation attempt, so later attempts, including ones after a
         // cancel, never run this again.
         NavigationService.Navigating -= NavigationService_Navigating;
         
         // Special Treatment for DeleteTransactionPage - NOT GOOD Code, but there doesn't seem to be
         // a nice solution...
         if (e.Content.GetType() == typeof(DeleteTransactionPage))
         {
            return;
         }

         // We are navigating away from this page without exiting, so we no longer need any work-in-progress
         // information that we saved - delete that...
         if (_model.Payment.Id != 0)
         {
           PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(_model.Payment.Id);
         }
      }
   }
}
