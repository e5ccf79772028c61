/*
 * Code-behind for the first-run setup page, whose view model receives both a navigation service
 * and this page as its IValidatablePage. The menu bar, home button and back button are all
 * disabled. The page is valid only when neither the sales tax box nor the proxy port box has a
 * binding validation error. The constructor also sizes the sales tax box from its own font.
 */
namespace Inventory.Program
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using UI;
    using ViewModel;

    public partial class FirstRunPage : BasePage, IValidatablePage
    {
        public FirstRunPage()
        {
            this.InitializeComponent();
            this.DataContext = new FirstRunViewModel(new KSMVVM.WPF.PageNavigationService(this), this);

            // The typeface is taken from the text box so that the measurement matches how text is
            // drawn in it.
            var typeface = new Typeface(this.salesTaxTextBox.FontFamily, this.salesTaxTextBox.FontStyle, this.salesTaxTextBox.FontWeight, this.salesTaxTextBox.FontStretch);
            var formattedText = new FormattedText("_______", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, this.salesTaxTextBox.FontSize, Brushes.Black);

            // The minimum width is twice the measured width of seven underscores, which is about
            // the width of fourteen underscores in that font.
            this.salesTaxTextBox.MinWidth = formattedText.Width * 2;
        }

        public override bool EnableMenuBar
        {
            get
            {
                return false;
            }
        }

        public override bool EnableHomeButton
        {
            get
            {
                return false;
            }
        }

        public override bool EnableBackButton
        {
            get
            {
                return false;
            }
        }

        public bool IsPageValid
        {
            get
            {
                // Validation.GetHasError reflects the bindings' validation state, so either box
                // failing its validation rule makes the page invalid.
                return !Validation.GetHasError(this.salesTaxTextBox) && !Validation.GetHasError(this.proxyPortTextBox);
            }
        }
    }
}
