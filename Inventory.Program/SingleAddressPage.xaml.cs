using KSMVVM.WPF;
using Inventory.Common.CustomerInformation;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System;

namespace Inventory.Program {
	public partial class SingleAddressPage : BasePage {
		private SingleCustomerDataViewModel<CustomerAddress> _model;

		public SingleAddressPage(Customer customer) : this(customer, new CustomerAddress()) { }

		public SingleAddressPage(Customer customer, CustomerAddress address) {
			InitializeComponent();
			
			// An Id of 0 marks a new address, so only an existing one gets the edit title.
			if (address.Id != 0) {
				Title = InterfaceResources.SingleAddressPage_TitleExisting;
			}

			_model = new SingleCustomerDataViewModel<CustomerAddress>(new PageNavigationService(this), customer, address);

			DataContext = _model;
		}

		// The properties just pass the properties along. This is kind of a hacky design, but this beats having to rewrite
		// a bunch of things using the ViewModel.
		public override Boolean WillLoseDataOnNavigate {
			get { return _model.WillLoseDataOnNavigate; }
			set { _model.WillLoseDataOnNavigate = value; }
		}

		public override Boolean SuppressNavigationWarning {
			get { return _model.SuppressNavigationWarning; }
			set { _model.SuppressNavigationWarning = value; }
		}

		private void BasePage_Loaded(object sender, RoutedEventArgs e) {
			if (_model.Customer.Id != 0) {  // If this is an EXISTING customer...
				// A missing timestamp on either side counts as DateTime.MinValue, so a null from
				// storage never marks the data as stale.
				DateTime? customerLastModified = PersistenceContainer.Customer.GetCustomerLastModified(_model.Customer.Id);

				// Make sure the data we are displaying isn't out-of-date...
				if (_model.Customer.LastModified.GetValueOrDefault(DateTime.MinValue) < customerLastModified.GetValueOrDefault(DateTime.MinValue)) {
					// Cleared before ReplaceWith so leaving for the error page is not treated as
					// losing data. The early return leaves the exit and navigation handlers
					// unattached, so this path never deletes the work in progress.
					WillLoseDataOnNavigate = false;
					ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
					return;
				}
			}

			Application.Current.Exit += new ExitEventHandler(Current_Exit);
			NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
		}

		private void BasePage_Unloaded(object sender, RoutedEventArgs e) {
			Application.Current.Exit -= Current_Exit;
			if (NavigationService != null)
				NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
		}

		private void Current_Exit(object sender, ExitEventArgs e) {
			if (_model.Customer.Id != 0 && e.ApplicationExitCode == 0) {
				// Delete the WIP if we exited the program cleanly. If there was an error, however, be sure to leave it alone.
				PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
			}
		}

		private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e) {
			// Detaches itself so it runs once per load. Removing a new delegate still works
			// because delegates compare by target and method.
			NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
			if (e.NavigationMode == NavigationMode.Back) return; // Still in progress
			if (_model.Customer.Id != 0) {
				PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
			}
		}
	}
}
