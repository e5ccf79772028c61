/*
 * A window that reports a major error. Its header names the exception type, and its text box shows
 * where the error file was saved, followed by the message and stack trace. Only the first inner
 * exception is added to the text. The exception itself stays available through the Exception
 * property.
 */
namespace Inventory.Program
{
    using Resources;
    using System;
    using System.Globalization;
    using System.Windows;

    public partial class ErrorWindow : Window
    {
        public ErrorWindow(string errorFilePath, Exception exception)
        {
            this.InitializeComponent();

            var saveFileMessage = string.Format(CultureInfo.InvariantCulture, ErrorResources.SavedErrorFileFormat, errorFilePath);

            this.Setup(saveFileMessage, exception);
        }

        private void Setup(string saveFileMessage, Exception exception)
        {
            string headerMessageText = string.Format(CultureInfo.InvariantCulture, ErrorResources.MajorErrorHeaderFormat, exception.GetType().ToString());
            this.Exception = exception;
            this.navLabel.Content = headerMessageText;
            // The saved-file note comes first, then a blank line, then the exception message and
            // its stack trace.
            this.mainTextBox.Text = saveFileMessage + "\n\n" + exception.Message + "\n" + exception.StackTrace;
            if (exception.InnerException != null)
            {
                // Only one level of inner exception is shown, so deeper nested causes do not
                // appear.
                this.mainTextBox.Text += "\n" + exception.InnerException.Message + "\n" + exception.InnerException.StackTrace;
            }
        }

        public Exception Exception { get; set; }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
