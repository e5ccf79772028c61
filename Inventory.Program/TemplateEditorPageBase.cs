/*
 * A base page for editing document templates in a rich XAML editor. The constructor loads the
 * source file into the editor, and Save writes the editor to the destination file. Subclasses
 * supply GeneratePreview and SetTemplateFile, and add field menu items through
 * GenerateTextMenuItem, which also records each field's display name. Saving first validates by
 * generating a preview, and uses those recorded names to report a missing field. The page flags
 * possible data loss once loaded and clears the flag only after a successful save.
 */
namespace Inventory.Program
{
    using Inventory.Common.Extensions;
    using KSMVVM.WPF;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Resources;

    public abstract partial class TemplateEditorPageBase : BasePage
    {
        public const string StatementTemplateType = "Statement";
        public const string OrderTemplateType = "Order";

        protected TemplateEditorPageBase(string xamlSourceFile, string xamlDestinationFile)
        {
            this.SourceFile = xamlSourceFile;
            this.DestinationFile = xamlDestinationFile;

            this.InitializeComponent();

            // FileMode.Open requires the source file to exist, and the editor content is parsed as
            // XAML.
            using (var fileStream = new FileStream(xamlSourceFile, FileMode.Open))
            {
                this.mainEditor.All.Load(fileStream, DataFormats.Xaml);
            }

            this.Loaded += (sender, e) =>
                {
                    // Set on load rather than in the constructor, so the flag is raised once the
                    // page is shown and stays raised until a save succeeds.
                    this.WillLoseDataOnNavigate = true;
                };

            // Maps the text a menu item inserts to its menu header. CheckFile uses it to turn a
            // missing field's raw text into a readable name.
            this.FieldNameDictionary = new Dictionary<string, string>();
        }

        public string SourceFile { get; private set; }

        public string DestinationFile { get; private set; }

        public override bool EnableHorizontalScroll
        {
            get
            {
                return false;
            }
        }

        public override bool LimitPageSize
        {
            get
            {
                return true;
            }
        }

        protected abstract string GeneratePreview();

        protected abstract void SetTemplateFile();

        protected MenuItem GenerateTextMenuItem(string headerText, string insertText)
        {
            var menuItem = new MenuItem { Header = headerText };

            menuItem.Click += (sender, e) =>
                {
                    this.mainEditor.AddTextAtCaret(insertText);
                };

            // Keyed by the inserted text. If two items insert the same text, the later header
            // replaces the earlier one.
            this.FieldNameDictionary[insertText] = headerText;

            return menuItem;
        }

        protected MenuItem GenerateTextMenuItem(Type inputType, string propertyName, string insertText)
        {
            // The header is the display name of the property on inputType.
            return this.GenerateTextMenuItem(inputType.DisplayNameFor(propertyName), insertText);
        }

        internal void SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        internal void SaveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command is marked handled even when validation fails, so it does not travel
            // further up the element tree.
            e.Handled = true;

            if (this.CheckFile())
            {
                // The steps run in order: write the destination, let the subclass register the
                // template, clear the data-loss flag, then go back. Clearing the flag before
                // GoBack keeps this navigation from being treated as losing unsaved work.
                this.SaveFile();
                this.SetTemplateFile();
                this.WillLoseDataOnNavigate = false;
                this.NavigationService.GoBack();
            }
        }

        internal void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The preview window is owned by the main window and centered on it. Show is not
                // modal, so editing can continue while it is open.
                var previewWindow = new XamlPreviewWindow(this.GeneratePreview());
                previewWindow.Owner = Application.Current.MainWindow;
                previewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                previewWindow.Show();
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);

                // An ImportExportException gets a fixed resource message. Any other exception
                // shows its own message on an error page.
                if (exception is Common.ImportExportException)
                {
                    this.NavigationService.Navigate(new ErrorPage(this, ErrorResources.StatementPreviewDisabled));
                }
                else
                {
                    this.NavigationService.Navigate(new ErrorPage(this, exception.Message));
                }
            }
        }

        protected void SaveFile()
        {
            // FileMode.Create overwrites any existing destination file.
            using (var fileStream = new FileStream(this.DestinationFile, FileMode.Create))
            {
                this.mainEditor.All.Save(fileStream, DataFormats.Xaml);
            }
        }
        
        /// <summary>
        /// Validity is tested by generating a preview and discarding it. Only ImportExportException
        /// counts as a template error here, and any other exception propagates to the caller.
        /// </summary>
        protected virtual bool CheckFile()
        {
            bool hasErrors = false;
            try
            {
                this.GeneratePreview();
            }
            catch (Common.ImportExportException e)
            {
                string errorFormatter = string.Empty;
                if (e.RequiredRepeatedFieldAbsent)
                {
                    errorFormatter = ErrorResources.Editor_RepeatingFieldMissingFormat;
                }
                else
                {
                    errorFormatter = ErrorResources.Editor_FieldMissingFormat;
                }

                // The dictionary indexer requires e.FieldText to have been registered through
                // GenerateTextMenuItem. The message shows both the readable name and the raw field
                // text.
                var errorMessage = string.Format(CultureInfo.InvariantCulture, errorFormatter, this.FieldNameDictionary[e.FieldText], e.FieldText);
                MessageBox.Show(errorMessage);

                hasErrors = true;
            }

            return !hasErrors;
        }

        internal void MainEditor_MinorError(object sender, Inventory.UI.MinorXamlEditorErrorEventArgs e)
        {
            // Any minor editor error shows the same cannot-insert-image message.
            MessageBox.Show(ErrorResources.CannotInsertImage, InterfaceResources.ProgramName, MessageBoxButton.OK);
        }

        protected IDictionary<string, string> FieldNameDictionary { get; private set; }
    }
}
