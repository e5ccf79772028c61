/*
 * Drives the first-run setup page. It loads the primary options for the page to edit. Start is
 * enabled only while both the options and the page are valid; it then clears ShowFirstRun, saves
 * the options and goes home.
 */
using Inventory.Common;
using Inventory.Common.Extensions;
using Inventory.Program.Extensions;
using Inventory.Program.Resources;
using Inventory.Program.Utility;
using Inventory.UI;
using KSMVVM.WPF;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public sealed class FirstRunViewModel : NavigatableViewModelBase
    {
        private IValidatablePage _page;

        /// <summary>
        /// Initializes a new instance of the FirstRunViewModel class.
        /// </summary>
        public FirstRunViewModel(IAppNavigationService nav,IValidatablePage page)
            : base(nav)
        {
            _page = page;
            Options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            // ShowFirstRun is cleared before saving so the stored options record that setup has
            // been completed.
            Start = new BasicCommand(() =>
            {
                Options.ShowFirstRun = false;
                PersistenceContainer.Options.Save(Options);
                Nav.GoHome();
            }, () => Options.IsValid() && _page.IsPageValid);
        }

        public PrimaryProgramOptions Options { get; private set; }

        public ICommand Start { get; private set; }
    }
}
