/*
 * Shows the about page, with an AboutViewModel that navigates through this page's navigation
 * service.
 */
namespace Inventory.Program
{
    using KSMVVM.WPF;

    public partial class AboutPage : BasePage
    {
        public AboutPage()
        {
            this.InitializeComponent();

            this.DataContext = new ViewModel.AboutViewModel(new PageNavigationService(this));
        }
    }
}
