using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using KSMVVM.WPF;

using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Program.ViewModel;
using System.Linq;

namespace Inventory.Program
{
	/// <summary>
	/// Interaction logic for SinglePhoneNumberPage.xaml
	/// </summary>
	public partial class SinglePhoneNumberPage : BasePage
	{
		private SingleCustomerDataViewModel<CustomerPhoneNumber> _model;

		public SinglePhoneNumberPage(Customer customer)
			: this(customer, new CustomerPhoneNumber()) { }

		public SinglePhoneNumberPage(Customer customer, CustomerPhoneNumber number)
		{
			InitializeComponent();
			// Only a number with a non-zero Id gets the title for an existing number.
			if (number.Id != 0)
			{
				this.Title = Inventory.Program.Resources.InterfaceResources.SinglePhoneNumberPage_TitleExisting;
			}
			_model = new SingleCustomerDataViewModel<CustomerPhoneNumber>(new PageNavigationService(this), customer, number);
			this.DataContext = _model;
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
        
        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Only customers with a non-zero Id are checked for newer stored data.
            if (_model.Customer.Id != 0)
            {
                DateTime persistenceDataLastModified = PersistenceContainer.Customer.GetCustomerLastModified(_model.Customer.Id).GetValueOrDefault(DateTime.MinValue);
                // A missing timestamp on either side counts as DateTime.MinValue, so a stored
                // customer with no timestamp never makes this copy stale, but a copy with no
                // timestamp is stale against any stored one.
                if (_model.Customer.LastModified.GetValueOrDefault(DateTime.MinValue) < persistenceDataLastModified)
                {
                    // Cleared before the page is replaced, so the replacement is not treated as
                    // losing unsaved work.
                    WillLoseDataOnNavigate = false;
                    this.ReplaceWith(new ErrorPage(this, Inventory.Program.Resources.ErrorResources.ExpiredData));
                    // Returning here skips both subscriptions, so an expired copy never deletes
                    // the work-in-progress file.
                    return;
                }
            }
            // Delete the WIP file any time the Program is shutdown.
            Application.Current.Exit += new ExitEventHandler(Current_Exit);
            // That only really works if the user navigated here.
            this.NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler with a new delegate still works, because delegates with the
            // same target and method compare equal.
            Application.Current.Exit -= new ExitEventHandler(Current_Exit);
            if (this.NavigationService != null)
            {  // Null means we're heading back to a now non-existent page
                this.NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            }
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {   // Exit the program, delete WIP (Work In Progress) file
            // We're in the middle of dealing with an existing customer, file already saved so delete
            // the WIP.
            if (_model.Customer.Id != 0 && e.ApplicationExitCode == 0)
            {   // Only delete if we exited properly and we're updating an existing customer.
                PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
            }
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Remove ourselves from the Navigating event handling nonsense, we're already clean.
            this.NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            // We're in the middle of dealing with an existing customer, file already saved so delete the WIP.
            if (e.NavigationMode == NavigationMode.Back)
            {   // They're going back so just maintain state, don't change anything and hope for the best.
                return;
            }

            // Where are they going? It doesn't matter, we're going to pop our models persistence file and navigate on our merry way.
            if (_model.Customer.Id != 0)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
            }
        }
    }
}
