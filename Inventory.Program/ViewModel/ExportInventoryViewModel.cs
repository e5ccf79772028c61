/*
 * Exports the whole inventory to a file in a format chosen by its extension. The constructor loads
 * every item across all pages, with all include settings, for display. DoExport asks for a save
 * path, picks a format from that path's extension and reads the properties to export from the
 * caller's delegate. It then navigates to a TaskPendingPage that runs the export and finally moves
 * to the home page.
 */
using Inventory.Common;
using Inventory.Common.InventoryInformation;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public sealed class ExportInventoryViewModel : NavigatableViewModelBase
    {
        public ExportInventoryViewModel(KSMVVM.WPF.IAppNavigationService nav,
            Func<ICollection<PropertyInfo>> getPropertiesToExport)
            : base(nav)
        {
            PropertiesToExportFunc = getPropertiesToExport;
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            ItemSearchOptions searchOptions = new ItemSearchOptions
            {
                Include = InventoryIncludeSetting.All,
                ItemsPerPage = options.SearchItemsPerPage
            };
            // The preview holds every item, as the export writes the whole inventory store.
            DisplayItems = PersistenceContainer.Inventory.GetEnumerableForPages(searchOptions).SelectMany(page => page).ToList();
            ExportCommand = new CustomCommand((x) => { DoExport(); });
        }

        #region public properties

        public ICollection<InventoryItem> DisplayItems { get; private set; }

        public Func<ICollection<PropertyInfo>> PropertiesToExportFunc { get; private set; }

        public ICommand ExportCommand { get; private set; }

        #endregion public properties

        #region public methods

        public void DoExport()
        {
            IInventoryFormat exportFormat = null;
            String fileName = String.Empty;
            // The dialog filter and the format lookup both come from this ExtensionFormats
            // instance, which the using block disposes once the name is chosen.
            using (ExtensionFormats<IInventoryFormat> extensionFormats = new ExtensionFormats<IInventoryFormat>("."))
            {
                Microsoft.Win32.SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = extensionFormats.FileDialogFilter;
                //Filter porbably not necessary, since the active plugins are filtered on files loaded,
                //but may as well be safe.
                if (fileDialog.ShowDialog() != true)
                {
                    return;
                }
                // A file name whose extension matches no format is reported through the null check
                // below.
                exportFormat = extensionFormats.GetInstanceForFileName(fileDialog.FileName);
                fileName = fileDialog.FileName;
            }

            if (exportFormat == null)
            {
                MessageBox.Show(ErrorResources.BadImportExportFileFormat);
                return;
            }
            // The delegate is called here, before navigation, and both values travel to bgFunc
            // inside an anonymous object.
            Object bgFuncArgs = new
            {
                FileName = fileName,
                Properties = PropertiesToExportFunc()
            };
            Func<IProgress<int>, Object, Object> bgFunc = (progress, arg) =>
            {
                // Dynamic binding reads FileName and Properties back from the anonymous object,
                // whose type cannot be named here.
                dynamic funcArg = arg;
                String path = funcArg.FileName as String;
                IList<PropertyInfo> props = funcArg.Properties as IList<PropertyInfo>;
                exportFormat.DoExport(PersistenceContainer.Inventory, path, props);
                // Progress is reported once, at 100, only after the whole export has finished.
                progress.Report(100);
                MessageBox.Show(InterfaceResources.ExportInventoryPage_Success,
                                    InterfaceResources.ProgramName,
                                    MessageBoxButton.OK);

                return null;
            };
            // The arguments are ignored; a new HomePage is always produced.
            Func<dynamic, BasePage> pageGenerationFunc = (args) => { return new HomePage(); };
            Nav.Navigate<TaskPendingPage>(() => TaskPendingPage.GeneratePage(bgFunc, bgFuncArgs, pageGenerationFunc));
        }

        #endregion public methods
    }
}
