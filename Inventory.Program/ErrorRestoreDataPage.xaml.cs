namespace Inventory.Program
{
    using KSMVVM.WPF;
    using ViewModel;

    /// <summary>
    /// Offers the drafts left by a crash; the list is read again each time the page is shown.
    /// </summary>
    public partial class ErrorRestoreDataPage : BasePage
    {
        public ErrorRestoreDataPage()
        {
            this.InitializeComponent();

            var model = new ErrorRestoreDataViewModel(new PageNavigationService(this));
            this.DataContext = model;
            this.Loaded += (sender, e) => model.OnLoaded();
        }
    }
}
