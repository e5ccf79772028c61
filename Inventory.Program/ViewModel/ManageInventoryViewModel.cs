/*
 * Backs the inventory menu page with links to the item list, the inventory check and the price
 * update, plus a back command. Two cached flags, filled by Refresh from persistence and the
 * program options, decide which links are enabled; both stay false until Refresh is called.
 */
using Inventory.UI;
using KSMVVM.WPF.ViewModel;
using System.Windows.Input;
using KSMVVM.WPF;
using Inventory.Program.Extensions;

namespace Inventory.Program.ViewModel {
    public sealed class ManageInventoryViewModel : NavigatableViewModelBase {

        public ManageInventoryViewModel(IAppNavigationService nav)
            : base(nav) {
            InventoryLink = new BasicCommand(ShowInventory);
            CheckInventoryLink = new BasicCommand(ShowCheckInventory, CanCheckInventory);
            UpdatePricesLink = new BasicCommand(ShowUpdatePrices, CanUpdatePrices);
            GoBack = new BasicCommand(() => Nav.GoBack());
        }


        public ICommand InventoryLink { get; private set; }
        public ICommand CheckInventoryLink { get; private set; }
        public ICommand UpdatePricesLink { get; private set; }
        public ICommand GoBack { get; private set; }

        private bool _hasItems;
        public bool HasItems {
            get {
                return _hasItems;
            }
            set {
                if (_hasItems != value) {
                    _hasItems = value;
                    this.OnPropertyChanged("HasItems");
                }
            }
        }

        /// <summary>
        /// Holds the TrackInventoryQuantities program option as of the last Refresh.
        /// </summary>
        private bool _trackingQty;
        public bool TrackingInventoryQuantities {
            get {
                return _trackingQty;
            }
            set {
                if (_trackingQty != value) {
                    _trackingQty = value;
                    this.OnPropertyChanged("TrackingInventoryQuantities");
                }
            }
        }

        /// <summary>
        /// Both flags are read fresh here; the guards below only see these cached values.
        /// </summary>
        public void Refresh() {
            this.HasItems = PersistenceContainer.Inventory.HasItems();
            this.TrackingInventoryQuantities =
                PersistenceContainer.Options.GetPrimaryProgramOptions().TrackInventoryQuantities;
        }
        

        private void ShowInventory() {
            Nav.Navigate(() => new InventoryPage());
        }

        private void ShowCheckInventory() {
            Nav.Navigate(() => new InventoryCheckScanPage());
        }

        /// <summary>
        /// A check needs both stored items and quantity tracking. Example: with items stored but
        /// tracking off, this is false while CanUpdatePrices is true.
        /// </summary>
        private bool CanCheckInventory() {
            return this.HasItems && this.TrackingInventoryQuantities;
        }

        private void ShowUpdatePrices() {
            Nav.Navigate(() => new InventoryPriceUpdatePage());
        }

        /// <summary>
        /// A price update needs only stored items, since that page loads every item.
        /// </summary>
        private bool CanUpdatePrices() {
            return this.HasItems;
        }
    }
}
