/*
 * Collects counted quantities for an inventory check. Each add of an InventoryItem either appends
 * an InventoryCheckItem with quantity 1 or increments the row that already holds that Id, so
 * EnteredItems keeps one row per Id. Any change the list reports sets WillLoseDataOnNavigate.
 * NextPage turns the entries into InventoryCheck input, asks it for discrepancies and opens
 * InventoryCheckCorrectionPage with them, setting SuppressNavigationWarning first. Items that
 * don't track inventory quantity are skipped both by AddItem and by the add command's can-execute
 * check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using Inventory.Common;
using Inventory.Common.Extensions;
using Inventory.Common.InventoryInformation;
using Inventory.Common.InventoryInformation.Check;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
    public sealed class InventoryCheckScanViewModel : NavigatableViewModelBase
    {
        /// <summary>
        /// A row of the check list: a copy of an item's Id, Name, Number and UnitPrice, plus the
        /// counted quantity the user enters.
        /// </summary>
        public sealed class InventoryCheckItem : BaseItem
        {
            private long _enteredQuantity;

            public InventoryCheckItem(InventoryItem item)
            {
                Id = item.Id;
                Name = item.Name;
                Number = item.Number;
                UnitPrice = item.UnitPrice;

                // A new row counts as one unit, since adding an item represents a single scan.
                EnteredQuantity = 1;
            }

            /// <summary>
            /// The declared valid range for a count is 1 to Int64.MaxValue, so zero and negative
            /// counts fall outside it.
            /// </summary>
            [Range(1d, Int64.MaxValue)]
            public long EnteredQuantity
            {
                get
                {
                    return _enteredQuantity;
                }

                set
                {
                    if (_enteredQuantity != value)
                    {
                        _enteredQuantity = value;
                        OnPropertyChanged("EnteredQuantity");
                    }
                }
            }

            public override decimal UnitPrice
            {
                get;
                set;
            }

            #region Equality Members
            public override bool Equals(object obj)
            {
                var other = obj as InventoryCheckItem;

                if (other == null)
                {
                    return false;
                }
                else
                {
                    // Two rows are equal only if their count, Id, Name, Number and Category all
                    // match, with strings compared ordinally.
                    return (EnteredQuantity == other.EnteredQuantity
                        && Id == other.Id
                        && String.Equals(Name, other.Name, StringComparison.Ordinal)
                        && String.Equals(Number, other.Number, StringComparison.Ordinal)
                        && Category == other.Category);
                }
            }

            public override int GetHashCode()
            {
                // Hashing on Id alone stays consistent with Equals, because equal rows always
                // share an Id; rows with different counts simply share a hash bucket.
                return Id.GetHashCode();
            }

            /// <summary>
            /// Reference equality covers the case where both sides are the same object or both are
            /// null. Otherwise a single null side gives false before Equals is called.
            /// </summary>
            public static bool operator ==(InventoryCheckItem lhs, InventoryCheckItem rhs)
            {
                if (Object.ReferenceEquals(lhs, rhs))
                {
                    return true;
                }

                if (Object.ReferenceEquals(lhs, null) || Object.ReferenceEquals(rhs, null))
                {
                    return false;
                }

                return lhs.Equals(rhs);
            }

            public static bool operator !=(InventoryCheckItem lhs, InventoryCheckItem rhs)
            {
                return !(lhs == rhs);
            }
            #endregion
        }

        private bool _willLoseDataOnNavigate;
        private bool _suppressNavigationWarning;
        private InventoryItem _selectedInventoryItem;
        private InventoryCheckItem _selectedCheckItem;

        public InventoryCheckScanViewModel(IAppNavigationService nav)
            : base(nav)
        {
            EnteredItems = new BindingList<InventoryCheckItem>();
            // The handler sets the unsaved-data flag, so it is attached right after the list is
            // created and before any row is added.
            EnteredItems.ListChanged += EnteredItemsListChanged;

            AddItemCommand = new BasicCommand(AddItemToList, CanAddItemToList);
            RemoveItemCommand = new BasicCommand(RemoveItemFromList, CanRemoveItemFromList);
            Cancel = new BasicCommand(() => Nav.GoBack());
            NextPage = new BasicCommand(DoFinish, CanFinish);
        }

        /// <summary>
        /// Passed straight to InventoryCheck as its partial-check flag when discrepancies are
        /// generated.
        /// </summary>
        public bool IsPartialCheck
        {
            get;
            set;
        }

        public BindingList<InventoryCheckItem> EnteredItems
        {
            get;
            private set;
        }

        public ICommand AddItemCommand
        {
            get;
            private set;
        }

        public ICommand RemoveItemCommand
        {
            get;
            private set;
        }

        public ICommand Cancel
        {
            get;
            private set;
        }

        public ICommand NextPage
        {
            get;
            private set;
        }

        public bool WillLoseDataOnNavigate
        {
            get
            {
                return _willLoseDataOnNavigate;
            }

            set
            {
                if (_willLoseDataOnNavigate != value)
                {
                    _willLoseDataOnNavigate = value;
                    OnPropertyChanged("WillLoseDataOnNavigate");
                }
            }
        }

        public bool SuppressNavigationWarning
        {
            get
            {
                return _suppressNavigationWarning;
            }

            set
            {
                if (_suppressNavigationWarning != value)
                {
                    _suppressNavigationWarning = value;
                    OnPropertyChanged("SuppressNavigationWarning");
                }
            }
        }

        public InventoryItem SelectedInventoryItem
        {
            get
            {
                return _selectedInventoryItem;
            }

            set
            {
                if (_selectedInventoryItem != value)
                {
                    _selectedInventoryItem = value;
                    OnPropertyChanged("SelectedInventoryItem");
                }
            }
        }

        public InventoryCheckItem SelectedCheckItem
        {
            get
            {
                return _selectedCheckItem;
            }

            set
            {
                if (_selectedCheckItem != value)
                {
                    _selectedCheckItem = value;
                    OnPropertyChanged("SelectedCheckItem");
                }
            }
        }

        public void AddItem(InventoryItem itemToAdd)
        {
            if (itemToAdd == null)
            {
                throw new ArgumentNullException("itemToAdd");
            }

            // Items not tracking their quantity cannot be audited at the moment.
            if (!itemToAdd.TrackInventoryQuantity)
            {
                return;
            }

            // SingleOrDefault relies on this method keeping one row per Id. Adding the same item
            // three times gives a single row with EnteredQuantity 3.
            InventoryCheckItem existingItem = EnteredItems.SingleOrDefault(i => i.Id == itemToAdd.Id);

            if (existingItem != null)
            {
                existingItem.EnteredQuantity += 1;
                return;
            }

            EnteredItems.Add(new InventoryCheckItem(itemToAdd));
        }

        /// <summary>
        /// Membership is checked by Id, but the removal itself goes through BindingList.Remove,
        /// which matches rows with Equals.
        /// </summary>
        public void RemoveItem(InventoryCheckItem itemToRemove)
        {
            if (itemToRemove == null)
            {
                throw new ArgumentNullException("itemToRemove", "itemToRemove cannot be null.");
            }
            else if (EnteredItems.Count(i => i.Id == itemToRemove.Id) == 0)
            {
                throw new ArgumentException("itemToRemove must be in EnteredItems", "itemToRemove");
            }

            EnteredItems.Remove(itemToRemove);
        }

        /// <summary>
        /// Builds a new InventoryCheck on each call from the current rows, keyed by item Id, and
        /// returns whatever discrepancies it reports.
        /// </summary>
        private ICollection<InventoryDiscrepancy> GenerateDiscrepancies()
        {
            var task = new InventoryCheck(PersistenceContainer.Inventory);
            task.IsPartialCheck = IsPartialCheck;

            foreach (InventoryCheckItem itemEntered in EnteredItems)
            {
                task.InputQuantities[itemEntered.Id] = itemEntered.EnteredQuantity;
            }

            return task.GenerateDiscrepancies();
        }

        #region Command Methods
        private void DoFinish()
        {
            // The suppress flag is set before leaving, so that moving to the correction page does
            // not trigger the unsaved-data warning.
            SuppressNavigationWarning = true;

            // Discrepancies are computed now, on the calling thread, and the page factory below
            // only captures the result.
            var discrepancies = GenerateDiscrepancies();

            Nav.Navigate<InventoryCheckCorrectionPage>(() =>
                {
                    return new InventoryCheckCorrectionPage(discrepancies);
                });
        }

        private bool CanFinish()
        {
            // Finishing needs at least one row, and every row must pass ItemsAreValid.
            return EnteredItems.Count > 0 && EnteredItems.ItemsAreValid();
        }

        private void EnteredItemsListChanged(object sender, ListChangedEventArgs e)
        {
            // Raised for any list change this BindingList reports, and this code only ever sets
            // the flag to true.
            WillLoseDataOnNavigate = true;
        }

        private void AddItemToList()
        {
            AddItem(_selectedInventoryItem);
        }

        private bool CanAddItemToList()
        {
            // Mirrors AddItem's tracking rule, so the add command is disabled rather than silently
            // ignored for untracked items.
            return (_selectedInventoryItem != null && _selectedInventoryItem.TrackInventoryQuantity);
        }

        private void RemoveItemFromList()
        {
            RemoveItem(_selectedCheckItem);
        }

        private bool CanRemoveItemFromList()
        {
            // RemoveItem throws on null, so the command is only enabled while a check row is
            // selected.
            return _selectedCheckItem != null;
        }
        #endregion
    }
}
