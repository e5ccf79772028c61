/*
 * Lets the user match the columns of an import document to InventoryItem properties, then imports
 * its rows. Refresh rebuilds ImportItems (one ExpandoObject per record, for display) and Mappings
 * (one empty InventoryImportMap per document field) from the shared Document, then raises
 * FieldsUpdated. Toggling FirstRowIsHeader switches the document's header mode and calls Refresh.
 * The BindingGridCommands set or clear PropertyToMapTo on SelectedMap, so a map must be selected
 * before they do anything. Import is enabled once Name and UnitPrice are both mapped; DoImport
 * then hands the document and a field-to-property dictionary to a background task on
 * TaskPendingPage, which maps, saves and reports progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Inventory.Common.InventoryInformation;
using Inventory.Common.InventoryInformation.Import;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
    public sealed class ImportInventoryViewModel : NavigatableViewModelBase
    {
        #region Private Data Members
        /// <summary>
        /// The mapping row that the BindingGridCommands act on; null means those commands do
        /// nothing.
        /// </summary>
        private InventoryImportMap _selectedMap;
        /// <summary>
        /// Backing field for FirstRowIsHeader; it starts false, so the document is assumed to use
        /// its default header until the user changes it.
        /// </summary>
        private bool _firstRowIsHeader;
        #endregion

        #region Events
        public event EventHandler FieldsUpdated;
        #endregion

        #region Constructor
        public ImportInventoryViewModel(IAppNavigationService nav, InventoryImportDocument doc)
            : base(nav)
        {
            Document = doc;
            ImportItems = new ObservableCollection<ExpandoObject>();
            Mappings = new ObservableCollection<InventoryImportMap>();

            // Counting the names works because SetSelectedItemProperty lets each property be
            // mapped by only one field. A count of 2 therefore means Name and UnitPrice are each
            // mapped once, and unmapped fields (null PropertyToMapTo) are filtered out first.
            Import = new BasicCommand(DoImport, () =>
                {
                    var mappedNames = Mappings
                        .Where(mapping => mapping.PropertyToMapTo != null)
                        .Select(mapping => mapping.PropertyToMapTo.Name);

                    // Name and UnitPrice must be mapped to import
                    return mappedNames.Count(s => s == "UnitPrice" || s == "Name") == 2;
                });

            // Each menu command maps the selected field to one InventoryItem property, and
            // QuantityOnHand targets InventoryQuantity. The anonymous object has no nameable type,
            // so it is exposed through a dynamic property.
            BindingGridCommands = new
                {
                    Name = new BasicCommand(() => SetSelectedItemProperty("Name")),
                    Number = new BasicCommand(() => SetSelectedItemProperty("Number")),
                    Description = new BasicCommand(() => SetSelectedItemProperty("Description")),
                    UnitPrice = new BasicCommand(() => SetSelectedItemProperty("UnitPrice")),
                    Cost = new BasicCommand(() => SetSelectedItemProperty("Cost")),
                    QuantityOnHand = new BasicCommand(() => SetSelectedItemProperty("InventoryQuantity")),
                    Clear = new BasicCommand(ClearSelectedItemProperty)
                };
        }
        #endregion

        #region Public Properties
        public ICommand Import
        {
            get;
            private set;
        }

        public dynamic BindingGridCommands
        {
            get;
            private set;
        }

        public InventoryImportDocument Document
        {
            get;
            private set;
        }

        public ObservableCollection<ExpandoObject> ImportItems
        {
            get;
            private set;
        }

        public ObservableCollection<InventoryImportMap> Mappings
        {
            get;
            private set;
        }

        public Visibility QuantityMenuItemVisibility
        {
            get
            {
                // This is read from the program options each time the binding asks, and no change
                // notification is raised for it here.
                if (PersistenceContainer.Options.GetPrimaryProgramOptions().TrackInventoryQuantities)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public InventoryImportMap SelectedMap
        {
            get { return _selectedMap; }

            set
            {
                if (_selectedMap != value)
                {
                    _selectedMap = value;
                    OnPropertyChanged("SelectedMap");
                }
            }
        }

        public bool FirstRowIsHeader
        {
            get { return _firstRowIsHeader; }

            set
            {
                if (_firstRowIsHeader != value)
                {
                    _firstRowIsHeader = value;

                    // Changing the header mode changes the document's fields and records. Refresh
                    // below rebuilds both collections, so any mappings the user already made are
                    // discarded.
                    if (_firstRowIsHeader)
                    {
                        Document.UseFirstRecordAsHeader();
                    }
                    else
                    {
                        Document.UseDefaultHeader();
                    }

                    Refresh();
                    OnPropertyChanged("FirstRowIsHeader");
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Both collections are cleared first, so calling this twice never duplicates rows or
        /// mappings. Every new mapping starts with PropertyToMapTo null, which disables Import
        /// until Name and UnitPrice are mapped again.
        /// </summary>
        public void Refresh()
        {
            ImportItems.Clear();
            Mappings.Clear();

            // Refresh the display
            foreach (IDictionary<string, string> rec in Document.Records)
            {
                // Each record key becomes a member of the ExpandoObject, so a record with keys A
                // and B yields a row whose A and B members hold the cell strings.
                ExpandoObject row = new ExpandoObject();

                foreach (KeyValuePair<string, string> val in rec)
                {
                    ((IDictionary<string, object>)row).Add(val.Key, val.Value);
                }

                ImportItems.Add(row);
            }

            foreach (InventoryImportField field in Document.Fields)
            {
                var mapping = new InventoryImportMap { FieldName = field.Name };
                Mappings.Add(mapping);
            }

            // Raised after both collections are rebuilt, so listeners see the new field set and
            // rows together.
            OnFieldsUpdated();
        }
        #endregion

        #region Private Methods
        private void DoImport()
        {
            // Runs as TaskPendingPage's background work. It takes its inputs only from args rather
            // than from this view model's state. It maps every record first, dropping any for
            // which MapToItem returns null, and then saves the results.
            Func<IProgress<int>, dynamic, IEnumerable<InventoryItem>> bgFunc = (IProgress<int> progress,
                dynamic args) =>
                {
                    var doc = args.Document as InventoryImportDocument;

                    var propMap = args.Mapping as IDictionary<string, PropertyInfo>;

                    var imported = new List<InventoryItem>();

                    // Each saved item adds 100 / Records.Count. With 3 records the reports are 33,
                    // 67 and 100, because Convert.ToInt32 rounds to the nearest integer. Math.Min
                    // caps the value at 100 in case floating-point accumulation overshoots it.
                    var docProgressIncrement = 100.0 / doc.Records.Count;
                    var docProgress = 0.0;

                    foreach (IDictionary<string, string> row in doc.Records)
                    {
                        InventoryItem item = doc.MapToItem(row, propMap);

                        if (item != null)
                        {
                            imported.Add(item);
                        }
                    }

                    // All saves go through a single batch-mode persistence object, which the using
                    // block disposes after the last item.
                    using (IInventoryBatchPersistence persistence = PersistenceContainer.Inventory.BatchMode())
                    {
                        foreach (InventoryItem item in imported)
                        {
                            persistence.Save(item);
                            docProgress += docProgressIncrement;

                            progress.Report(Math.Min(Convert.ToInt32(docProgress), 100));
                        }
                    }

                    MessageBox.Show(InterfaceResources.ImportInventoryPage_Success,
                                    InterfaceResources.ProgramName,
                                    MessageBoxButton.OK);

                    return imported;
                };

            // Keyed by field name, with null for fields the user left unmapped. ToDictionary
            // throws an ArgumentException if two mappings share a FieldName.
            var bgFuncArgs = new
            {
                Document = Document,
                Mapping = Mappings.ToDictionary(map => map.FieldName, map => map.PropertyToMapTo)
            };

            // Whatever was imported, the task page moves on to a new HomePage when the work
            // completes.
            Func<IEnumerable<InventoryItem>, BasePage> pageGenerationFunc = unused =>
                {
                    return new HomePage();
                };

            Nav.Navigate<TaskPendingPage>(() =>
                TaskPendingPage.GeneratePage(bgFunc, bgFuncArgs, pageGenerationFunc));
        }

        private void OnFieldsUpdated()
        {
            // CompareExchange with null as both the value and the comparand never changes the
            // field and returns its current delegate. The handler list is copied into a local
            // once, so an unsubscribe between the null check and the call cannot leave a null to
            // invoke.
            EventHandler handler = Interlocked.CompareExchange(ref FieldsUpdated, null, null);

            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void ClearSelectedItemProperty()
        {
            InventoryImportMap selected = SelectedMap;

            if (selected != null)
            {
                selected.PropertyToMapTo = null;
            }
        }

        /// <summary>
        /// Before assigning, any other field already mapped to the same property is unmapped. For
        /// example, if column A is mapped to Name and the user maps column B to Name, A is cleared,
        /// so each property keeps at most one field.
        /// </summary>
        private void SetSelectedItemProperty(string propertyName)
        {
            PropertyInfo property = typeof(InventoryItem).GetProperty(propertyName);

            InventoryImportMap selected = SelectedMap;

            if (selected != null)
            {
                RemoveCurrentMapping(property);
                selected.PropertyToMapTo = property;
            }
        }

        /// <summary>
        /// Stopping at the first match is enough because SetSelectedItemProperty keeps at most one
        /// map per property.
        /// </summary>
        private void RemoveCurrentMapping(PropertyInfo property)
        {
            foreach (InventoryImportMap map in Mappings)
            {
                if (map.PropertyToMapTo == property)
                {
                    map.PropertyToMapTo = null;
                    return;
                }
            }
        }
        #endregion
    }
}
