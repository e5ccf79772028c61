/*
 * A page that shows an error message, either as plain text or as a prepared collection of inlines.
 * Both constructors share Setup, which loads the markup and titles the page after the page that
 * failed. The menu bar, home button and back button are all turned off. EmptyInventoryPage builds
 * the inline form: the message followed by a link to the inventory page.
 */
namespace Inventory.Program
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Resources;

    public partial class ErrorPage : BasePage
    {
        public ErrorPage(Page sourcePage, string message)
        {
            this.Setup(sourcePage);
            this.messageBlock.Text = message;
        }

        /// <summary>
        /// Protected because only the factory below builds pages from inlines. The inlines are
        /// copied into an array first and then added to the message block in their original order.
        /// </summary>
        protected ErrorPage(Page sourcePage, InlineCollection inlinesToShow)
        {
            this.Setup(sourcePage);

            var inlineArray = new Inline[inlinesToShow.Count];
            inlinesToShow.CopyTo(inlineArray, 0);
            this.messageBlock.Inlines.AddRange(inlineArray);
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

        private void Setup(Page sourcePage)
        {
            this.InitializeComponent();

            // The title is built by inserting the source page's Title into a resource format
            // string.
            this.Title = string.Format(CultureInfo.InvariantCulture, InterfaceResources.ErrorPage_TitleFormat, sourcePage.Title);
        }

        public static ErrorPage EmptyInventoryPage(Page sourcePage, string message)
        {
            var hyperlink = new Hyperlink();
            hyperlink.Inlines.Add("Manage Inventory");
            hyperlink.NavigateUri = new Uri("InventoryPage.xaml", UriKind.Relative);

            var label = new Label();
            label.Content = hyperlink;
            label.LayoutTransform = new ScaleTransform(1.5, 1.5);

            // InlineCollection cannot be created directly, so a throwaway TextBlock provides an
            // empty one.
            var inlineCollection = new TextBlock().Inlines;
            inlineCollection.Add(message);
            inlineCollection.Add(new LineBreak());
            inlineCollection.Add(new LineBreak());
            // Adding a UIElement to an inline collection wraps it in an InlineUIContainer. This
            // places the enlarged link label two line breaks below the message.
            inlineCollection.Add(label);

            return new ErrorPage(sourcePage, inlineCollection);
        }
    }
}
