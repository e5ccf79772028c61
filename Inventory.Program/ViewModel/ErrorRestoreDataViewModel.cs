/*
 * Lists the unfinished work-in-progress records kept by the persistence layer and lets the user
 * either delete one or reopen it on its edit page. OnLoaded fills Items from the stored data, or
 * goes to the home page once nothing is left. Selecting an entry through SelectedItem enables both
 * commands, and deleting reloads the list, so removing the last record leads home. Each action
 * dispatches on the exact runtime type of the record: order, inventory item, customer or payment.
 */
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;
using KSMVVM.WPF.ViewModel;
using System;
using System.Collections.ObjectModel;

namespace Inventory.Program.ViewModel {
    public sealed class ErrorRestoreDataViewModel : NavigatableViewModelBase {

        public ErrorRestoreDataViewModel(IAppNavigationService nav)
            : base(nav) {
            Items = new ObservableCollection<DataItem>();

            //setup the commands
            DeleteSelected = new CustomCommand((x) => {
                var id = _selectedItem.Data.Id;
                var dataType = _selectedItem.Data.GetType();
                // The checks compare exact types, so a record of any other type, a subclass
                // included, ends in NotSupportedException.
                if (dataType == typeof(Order)) {
                    PersistenceContainer.WorkInProgressPersistence.Delete<Order>(id);
                } else if (dataType == typeof(InventoryItem)) {
                    PersistenceContainer.WorkInProgressPersistence.Delete<InventoryItem>(id);
                } else if (dataType == typeof(Customer)) {
                    PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(id);
                } else if (dataType == typeof(Payment)) {
                    PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(id);
                } else {
                    throw new NotSupportedException();    
                }
                // Reloading rebuilds Items from storage; when the deleted record was the last one,
                // OnLoaded navigates to the home page instead.
                this.OnLoaded();
            }, (x) => _selectedItem != null);

            EditSelected = new CustomCommand(DoEditSelected, 
                (x) => _selectedItem != null);

        }

        /// <summary>
        /// Opens the edit page that matches the record's type and hands it the stored record; the
        /// command's guard means _selectedItem is set whenever this runs.
        /// </summary>
        private void DoEditSelected(object unused) {
            var dataType = _selectedItem.Data.GetType();
            if (dataType == typeof(Order)) {
                Nav.Navigate(() =>
                    new SingleOrderPage(_selectedItem.Data as Order));
            } else if (dataType == typeof(InventoryItem)) {
                Nav.Navigate(() =>
                    new SingleItemPage(_selectedItem.Data as InventoryItem));
            } else if (dataType == typeof(Customer)) {
                Nav.Navigate(() =>
                    new SingleCustomerPage(_selectedItem.Data as Customer));
            } else if (dataType == typeof(Payment)) {
                Nav.Navigate(() =>
                    new SinglePaymentPage(_selectedItem.Data as Payment)); 
            } else {
                throw new InvalidOperationException();    
            }
        }

        public CustomCommand DeleteSelected { get; private set; }
        public CustomCommand EditSelected { get; private set;}

        public ObservableCollection<DataItem> Items { get; private set; }
        
        /// <summary>
        /// Wraps one stored record for the list; TypeName gives its localized type label and throws
        /// for any type outside the four handled ones.
        /// </summary>
        public class DataItem {
            
            public DataItem(IModel data) {
                Data = data;
            }
            
            public IModel Data { get; private set; }
            public string TypeName {
                get {
                    var dataType = Data.GetType();
                    if (dataType == typeof(Order)) {
                        return ViewModelResources.ErrorRestoreData_Order;
                    } else if (dataType == typeof(InventoryItem)) {
                        return ViewModelResources.ErrorRestoreData_Item;
                    } else if (dataType == typeof(Customer)) {
                        return ViewModelResources.ErrorRestoreData_Customer;
                    } else if (dataType == typeof(Payment)) {
                        return ViewModelResources.ErrorRestoreData_Payment;
                    } else {
                        throw new InvalidOperationException();
                    }
                }
            }
        }

        private DataItem _selectedItem;
        /// <summary>
        /// The selected DataItem in the Items collection
        /// </summary>
        public DataItem SelectedItem {
            get {
                return _selectedItem;
            }
            set {
                if (_selectedItem != value) {
                    _selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                    // Raising CanExecuteChanged lets bound buttons re-query their guards, which
                    // depend only on whether a selection exists.
                    this.DeleteSelected.TriggerCanExecuteChanged();
                    this.EditSelected.TriggerCanExecuteChanged();
                }
            }
        }
            

        /// <summary>
        /// Call whenever the page is loaded
        /// </summary>
        public void OnLoaded() {
            // The constructor leaves Items empty, so this must run before the list shows anything;
            // with no stored data the page is replaced by the home page.
            if (!PersistenceContainer.WorkInProgressPersistence.HasAnyDataForExisting()) {
                //redirect to the home page if there is no data
                Nav.Navigate<HomePage>(() => new HomePage());
                return;
            }                

            //otherwise clear and populate the list
            this.Items.Clear();
            // The list is cleared first so that repeated calls, such as the one after a delete, do
            // not duplicate entries.
            foreach (var d in PersistenceContainer.WorkInProgressPersistence.AllExistingData()) {
                this.Items.Add(new DataItem(d));
            }
        }
    }
}
