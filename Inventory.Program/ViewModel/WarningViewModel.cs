using Inventory.UI;
using KSMVVM.WPF;
using System;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public sealed class WarningViewModel : NavigatableViewModelBase
    {
        private bool _doNotShowWarningAgain;

        public WarningViewModel(IAppNavigationService nav, Action<bool, IAppNavigationService> onAcceptCallback)
            :base(nav)
        {
            OnAcceptCallback = onAcceptCallback;

            Accept = new BasicCommand(() => 
                {
                    // Cleared before the callback or GoBack, so leaving this page does not prompt
                    // about lost data.
                    this.WillLoseDataOnNavigate = false;
                    // The callback receives true when the warning should keep showing, the inverse
                    // of the checkbox.
                    OnAcceptCallback.Invoke(!DoNotShowWarningAgain, Nav); 
                });

            Cancel = new BasicCommand(() => 
                {
                    this.WillLoseDataOnNavigate = false;
                    Nav.GoBack();
                });

            // Starts true so leaving the page by other means than Accept or Cancel can warn the
            // user.
            WillLoseDataOnNavigate = true;
        }

        /// <summary>
        /// Gets the callback to be invoked when the user selects OK.
        /// The bool parameter indicates if the warning should continue to be displayed.
        /// The navigation service can be used to provide additional navigation relative 
        /// to the calling page.
        /// </summary>
        public Action<bool, IAppNavigationService> OnAcceptCallback { get; private set; }

        public ICommand Accept { get; private set; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand Cancel { get; private set; }

        public bool WillLoseDataOnNavigate { get; set; }

        /// <summary>
        /// Gets or sets a value that controls if this page will disable itself in future versions
        /// of the application.
        /// </summary>
        public bool DoNotShowWarningAgain
        {
            get
            {
                return _doNotShowWarningAgain;
            }
            set
            {
                if (_doNotShowWarningAgain != value)
                {
                    _doNotShowWarningAgain = value;
                    OnPropertyChanged("DoNotShowWarningAgain");
                }
            }
        }
    }
}
