using KSMVVM.WPF.ViewModel;
using Microsoft.Win32;
using KSMVVM.WPF;
using System;
using System.Windows.Input;
using System.Windows;
using Inventory.Common.InventoryInformation;
using Inventory.Common.InventoryInformation.Import;
using Inventory.Program.Resources;
using System.Dynamic;
using Inventory.Common;
using Inventory.UI;
using System.ComponentModel.DataAnnotations;



namespace Inventory.Program.ViewModel {
    /// <summary>
    /// Page that starts an import of stock items, opens the export pages, or goes back.
    /// </summary>
    public sealed class ImportExportViewModel : NavigatableViewModelBase {

        public ImportExportViewModel(IAppNavigationService nav)
            : base(nav) {
            ImportInventoryLink = new CustomCommand(GoToImportInventory);
            ExportInventoryLink = new CustomCommand(GoToExportInventory);
            ExportAllLink = new CustomCommand(GoToExportAll);
            GoBack = new BasicCommand(() => Nav.GoBack());
        }



        public ICommand ImportInventoryLink { get; private set; }
        public ICommand ExportInventoryLink { get; private set; }
        public ICommand ExportAllLink { get; private set; }
        public ICommand GoBack { get; private set; }

        /// <summary>
        /// Lets the user pick a file, chooses a reader from the file's extension, then builds the
        /// import document off the UI thread before showing the import page.
        /// </summary>
        private void DoImportInventory() {
            IInventoryFormat importFormat = null;
            var fileName = string.Empty;

            //get the file dialog and import format
            using (var extensionFormats = new ExtensionFormats<IInventoryFormat>(".")) {
                var ofd = new OpenFileDialog();
                ofd.Filter = extensionFormats.FileDialogFilter;

                var res = ofd.ShowDialog();
                // A cancelled or closed dialog gives false or null, so anything but true ends the
                // import quietly.
                if (res != true) { return; }

                fileName = ofd.FileName;
                // The reader is chosen while the ExtensionFormats instance is still open, since it
                // is disposed when the using block ends.
                importFormat = extensionFormats.GetInstanceForFileName(ofd.FileName);
            }

            //if we don't have a valid import format, exit
            if (importFormat == null) {
                MessageBox.Show(ErrorResources.BadImportExportFileFormat);
                return;
            }

            //on an background thread... create the import document
            Func<IProgress<int>, string, InventoryImportDocument> bgFunc =
                (progress, importFileName) => {
                    var doc = importFormat.GetImportDocument(importFileName);
                    progress.Report(100);
                    return doc;
                };

            //on the main thread... now that we have a valid document
            //create the import page that allows the user to select the import fixer.
            Func<InventoryImportDocument, BasePage> pageGenerationFunc =
                new Func<InventoryImportDocument, BasePage>(
                (InventoryImportDocument doc) => new ImportInventoryPage(doc));

            //Run the process
            Nav.Navigate(() => TaskPendingPage.GeneratePage(bgFunc, fileName, pageGenerationFunc));
        }

        /// <summary>
        /// Imports the database from another format
        /// </summary>
        private void GoToImportInventory(object unused) {
            DoImportInventory();
        }
        private void GoToExportInventory(object unused) {
            Nav.Navigate(() => new ExportInventoryPage());
        }
        private void GoToExportAll(object unused) {
            Nav.Navigate(() => new ExportAllPage());
        }





    }
}
