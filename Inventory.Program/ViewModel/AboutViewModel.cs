/*
 * Supplies the about page with the assembly version, the site text and the license text, plus two
 * commands: one opens the site address through the shell, the other returns to the previous page.
 */
using Inventory.UI;
using KSMVVM.WPF.ViewModel;
using System.Windows.Input;
using Inventory.Program.Resources;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel {
    public sealed class AboutViewModel : NavigatableViewModelBase {

        public AboutViewModel(IAppNavigationService nav)
            : base(nav) {
            VersionInfo = typeof(AboutViewModel).Assembly.GetName().Version.ToString();
            SiteLinkText = InterfaceResources.ProgramSite;
            LicenseText = Properties.Resources.Licenses;
            // UseShellExecute makes the system open the site address with its default handler
            // instead of treating it as an executable path.
            SiteLinkVisit = new BasicCommand(() => System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(InterfaceResources.ProgramSite) { UseShellExecute = true }));
            GoBack = new BasicCommand(() => Nav.GoBack());
        }

        

        public string VersionInfo { get; set; }
        public string SiteLinkText { get; set; }
        public string LicenseText { get; private set; }

        public ICommand SiteLinkVisit { get; private set; }
        public ICommand GoBack { get; private set; }
    }
}
