/*
 * Exposes commands that open SingleItemPage, either empty for a new item or with the selected
 * item's Id for editing.
 */
using System.Windows.Input;
using Inventory.Common.InventoryInformation;
using Inventory.UI;
using KSMVVM.WPF;
using Inventory.Common;

namespace Inventory.Program.ViewModel
{
    public sealed class InventoryViewModel : NavigatableViewModelBase
    {
        private InventoryItem _selectedItem;

        public InventoryViewModel(IAppNavigationService nav)
            : base(nav)
        {
            AddItem = new BasicCommand(() =>
                {
                    Nav.Navigate<SingleItemPage>(() => new SingleItemPage());
                });

            // EditItem reads SelectedItem.Id, so its can-execute check keeps it disabled until an
            // item is selected.
            EditItem = new BasicCommand(() =>
                {
                    Nav.Navigate<SingleItemPage>(() => new SingleItemPage(SelectedItem.Id));
                }, () => (SelectedItem != null));
        }

        public ICommand AddItem { get; private set; }

        public ICommand EditItem { get; private set; }

        public InventoryItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
    }
}
