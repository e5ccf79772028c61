/*
 * Shows the discrepancies that an inventory check produced. Once every discrepancy passes IsValid,
 * Save writes each replacement quantity back to its stored item on a background task via
 * TaskPendingPage and then moves to the home page. WillLoseDataOnNavigate and
 * SuppressNavigationWarning are flags for navigation warnings, and both Cancel and a finished save
 * set the suppress flag before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Inventory.Common.InventoryInformation.Check;
using Inventory.Common.InventoryInformation;
using Inventory.Common.Extensions;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
    public sealed class InventoryCheckCorrectionViewModel : NavigatableViewModelBase
    {
        private bool _willLoseDataOnNavigate;
        private bool _suppressNavigationWarning;        

        public InventoryCheckCorrectionViewModel(IAppNavigationService nav, ICollection<InventoryDiscrepancy> discrepancies)
            : base(nav)
        {
            Discrepancies = discrepancies;
            // Unsaved work exists only when there is at least one discrepancy; an empty collection
            // leaves the flag false.
            WillLoseDataOnNavigate = (Discrepancies.Count != 0);

            Save = new BasicCommand(DoFinish, () => IsValid);

            // The suppress flag is set before GoBack so that the deliberate cancel is not met by
            // the data-loss warning.
            Cancel = new BasicCommand(() =>
                {
                    SuppressNavigationWarning = true;
                    Nav.GoBack();
                });
        }

        public ICollection<InventoryDiscrepancy> Discrepancies
        { 
            get; 
            private set;
        }

        public ICommand Save
        {
            get;
            private set;
        }

        public ICommand Cancel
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

        private bool IsValid
        {
            get
            {
                // Valid only when no discrepancy reports itself invalid, so an empty collection
                // counts as valid.
                return Discrepancies.Count(d => d.IsValid() == false) == 0;
            }
        }

        private void DoFinish()
        {
            // The command's can-execute check is repeated here because the method also guards
            // against being run while any discrepancy is invalid.
            if (!IsValid)
            {
                return;
            }

            Func<IProgress<int>, ICollection<InventoryDiscrepancy>, object> bgFunc = (progress,
                discrepancies) =>
            {
                // Progress rises by 100 / Count for each corrected item, so 4 discrepancies report
                // 25, 50, 75 and 100. Math.Min keeps rounding drift from going past 100.
                var discrepIncrement = 100.0 / discrepancies.Count;
                var discrepProgress = 0.0;

                foreach (InventoryDiscrepancy discrep in discrepancies)
                {
                    // Each item is loaded fresh by Id, given the replacement quantity and saved on
                    // its own, with no batch.
                    InventoryItem item = PersistenceContainer.Inventory.GetItem(discrep.Id);
                    item.InventoryQuantity = discrep.ReplacementQuantity.Value;
                    PersistenceContainer.Inventory.Save(item);

                    discrepProgress += discrepIncrement;
                    progress.Report(Math.Min(Convert.ToInt32(discrepProgress), 100));
                }

                return null;
            };

            Func<object, BasePage> pageGenerationFunc = unused =>
                {
                    return new HomePage();
                };

            SuppressNavigationWarning = true;

            Nav.Navigate<TaskPendingPage>(() =>
                TaskPendingPage.GeneratePage(bgFunc, Discrepancies, pageGenerationFunc));
        }
    }
}
