/*
 * Base view model that keeps the navigation service it is constructed with; subclasses may replace
 * it through the protected setter.
 */
using KSMVVM.WPF;
using KSMVVM.WPF.ViewModel;

namespace Inventory.UI {
    public class NavigatableViewModelBase : ViewModelBase {
        #region Constructors
        public NavigatableViewModelBase(IAppNavigationService nav) {
            Nav = nav;
        }
        #endregion
        #region Properties
        public IAppNavigationService Nav { get; protected set; }
        #endregion
    }
}
