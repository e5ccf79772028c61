/*
 * Loads the given XAML string, encoded as UTF-8, into the whole content of the preview box when
 * the window is created.
 */
namespace Inventory.Program
{
    using System.IO;
    using System.Text;
    using System.Windows;
    using Inventory.UI;

    /// <summary>
    /// Shows a filled-in template, read-only.
    /// </summary>
    public partial class XamlPreviewWindow : Window
    {
        public XamlPreviewWindow(string xaml)
        {
            this.InitializeComponent();

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
            {
                this.previewTextBox.All().Load(stream, DataFormats.Xaml);
            }
        }
    }
}
