using Inventory.UI;
using KSMVVM.WPF.ViewModel;
using System.Windows.Input;
using Inventory.Program.Resources;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel {
    /// <summary>
    /// Data for the About page; only the license text is fixed after it is set.
    /// </summary>
    public sealed class AboutViewModel : NavigatableViewModelBase {

        

        public string VersionInfo { get; set; }
        public string SiteLinkText { get; set; }
        public string LicenseText { get; private set; }

        public ICommand SiteLinkVisit { get; private set; }
        public ICommand GoBack { get; private set; }
    }
}
