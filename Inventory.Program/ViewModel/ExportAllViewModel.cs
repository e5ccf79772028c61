/*
 * Exports inventory, customers, orders and payments into one XML file the user picks. Each section
 * has its own generator: records are read from persistence in pages of 100, each page is
 * serialized with XmlSerializer to its own temporary file, and those files are read back into
 * DataSets and merged into one named DataSet, which is written to another temporary file.
 * DoExportAll then loads the four section files in a fixed order, appends each root under a single
 * combined root element, deletes the temporaries and saves the result.
 */
using Inventory.Common.CustomerInformation;
using Inventory.UI;
using KSMVVM.WPF;
using KSMVVM.WPF.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Inventory.Program.Resources;
using System.Data;
using System.Windows;
using System.Xml.Linq;
using Inventory.Common.TransactionInformation;
using Inventory.Common.InventoryInformation;
using System.Globalization;

namespace Inventory.Program.ViewModel {
    public sealed class ExportAllViewModel : NavigatableViewModelBase {

        public ExportAllViewModel(IAppNavigationService nav)
            : base(nav) {
            this.ExportAll = new CustomCommand((x) => {
                // An empty name means the dialog was cancelled, so nothing is written and the page
                // stays open.
                var exportFileName = ExportFileName();
                if (String.IsNullOrEmpty(exportFileName)) {
                    //user didn't select a file
                    return;
                }
                var showError = false;
                // Only PathTooLongException is turned into an error message; any other exception
                // leaves the command without a message and without navigating back.
                try {
                    this.DoExportAll(exportFileName);
                } catch (PathTooLongException) {
                    showError = true;
                }
                if (showError) {
                    MessageBox.Show(ViewModelResources.ExportAll_Error);
                    return;
                }
                // Success is reported, and the page closes, only after the whole file has been
                // saved.
                MessageBox.Show(ViewModelResources.ExportAll_Done);
                this.Nav.GoBack();
            });

            this.GoBack = new CustomCommand((x) => {
                this.Nav.GoBack();
            });
        }

        public ICommand ExportAll { get; private set; }
        public ICommand GoBack { get; private set; }

        //get the filename to export to.
        private string ExportFileName() {
            var sf = new SaveFileDialog();
            sf.Filter = "xml files (*.xml)|*.xml|All Files (*.*)|*.*";

            // ShowDialog returns a nullable bool; both false and null count as cancelled and yield
            // String.Empty.
            var res = sf.ShowDialog();
            if (!res.GetValueOrDefault()) {
                return String.Empty;
            }

            return sf.FileName;
        }

        private void DoExportAll(string fileName) {
            //first, we are going to generate the files
            List<string> tempFiles = new List<string>();
            // This order sets the order of the child elements in the saved file: inventory,
            // customers, orders, payments.
            tempFiles.Add(GenerateInventoryFile());      
            tempFiles.Add(GenerateCustomersFile());      
            tempFiles.Add(GenerateOrdersFile());      
            tempFiles.Add(GeneratePaymentsFile());     
            
            var dataRoot = new XElement("TalvilinInventoryManager");
            foreach (var file in tempFiles) {
                XDocument doc;
                // The using block closes the stream before the file is deleted below, so the
                // delete does not run against an open handle.
                using (var fileInput = File.OpenRead(file)) {
                    doc = XDocument.Load(fileInput);
                }
                // Each section's DataSet name (Inventory, Customers, Orders, Payments) is the root
                // of its file and becomes a direct child of the combined root.
                dataRoot.Add(doc.Root);
                File.Delete(file);
            }
            
            var dataDocument = new XDocument(dataRoot);
            dataDocument.Save(fileName);
        }

        
        /// <summary>
        /// Example: with 250 matching items the enumeration yields pages of 100, 100 and 50, so
        /// three page files are written and then merged into one Inventory data set.
        /// </summary>
        private static string GenerateInventoryFile() {
            var itemSearch = new ItemSearchOptions() { 
                ItemsPerPage = 100, 
                Include = InventoryIncludeSetting.Normal 
            };
            List<string> dataFiles = new List<string>();
            foreach (var page in PersistenceContainer.Inventory.GetEnumerableForPages(itemSearch)) {
                // GetTempFileName creates an empty file and returns its path; File.Create below
                // overwrites it with the serialized page.
                var file = Path.GetTempFileName();
                dataFiles.Add(file);
                var ser = new XmlSerializer(typeof(List<InventoryItem>));
                using (var myStream = File.Create(file)) {
                    ser.Serialize(myStream, new List<InventoryItem>(page));
                }
            }

            var finalResult = Path.GetTempFileName();
            var finalSet = new DataSet("Inventory");
            // Every DataSet here uses the invariant culture, so the page sets merged into the
            // final set share one locale.
            finalSet.Locale = CultureInfo.InvariantCulture;

            foreach (var file in dataFiles) {
                //Read the file into the data set
                var set = new DataSet();
                set.Locale = CultureInfo.InvariantCulture;

                using (var ms = File.OpenRead(file)) {
                    set.ReadXml(ms);
                }
                //merge the file to the full data set
                finalSet.Merge(set);
                // Each page file is removed as soon as it has been merged, leaving only the
                // returned result file.
                File.Delete(file);
            }

            //write out the data set
            finalSet.WriteXml(finalResult);
            return finalResult;
        }

        /// <summary>
        /// Uses the same page-to-DataSet pipeline as the inventory section; ShowHidden is set so
        /// hidden customers are included too.
        /// </summary>
        private static string GenerateCustomersFile() {
            var customerSearch = new CustomerSearchOptions() {
                ItemsPerPage = 100,
                ShowHidden = true,
            };
            List<string> dataFiles = new List<string>();
            foreach (var page in PersistenceContainer.Customer.GetEnumerableForCustomerPages(customerSearch)) {
                var file = Path.GetTempFileName();
                dataFiles.Add(file);
                var ser = new XmlSerializer(typeof(List<Customer>));
                using (var myStream = File.Create(file)) {
                    ser.Serialize(myStream, new List<Customer>(page));
                }
            }

            var finalResult = Path.GetTempFileName();
            var finalSet = new DataSet("Customers");
            finalSet.Locale = CultureInfo.InvariantCulture;

            foreach (var file in dataFiles) {
                //Read the file into the data set
                var set = new DataSet();
                set.Locale = CultureInfo.InvariantCulture;
                using (var ms = File.OpenRead(file)) {
                    set.ReadXml(ms);
                }
                //merge the file to the full data set
                finalSet.Merge(set);
                File.Delete(file);
            }

            //write out the data set
            finalSet.WriteXml(finalResult);
            return finalResult;
        }

        /// <summary>
        /// Transactions arrive as summaries of mixed types; each page keeps only the orders and
        /// loads each one in full by id before serializing.
        /// </summary>
        private static string GenerateOrdersFile() {
            var transactionSearch = new TransactionSearchOptions() {
                ItemsPerPage = 100,
                ShowHidden = true,
            };
            List<string> dataFiles = new List<string>();
            foreach (var page in PersistenceContainer.Transaction.GetEnumerableForPages(transactionSearch)) {
                // A file is created for every page, even one holding no orders, and in that case
                // it receives an empty list.
                var file = Path.GetTempFileName();
                dataFiles.Add(file);

                List<Order> orders = new List<Order>();
                foreach (var ts in page.Where(s => s.TransactionType == TransactionType.Order)) {
                    orders.Add(PersistenceContainer.Transaction.GetOrder(ts.Id));
                }
                
                var ser = new XmlSerializer(typeof(List<Order>));
                using (var myStream = File.Create(file)) {
                    ser.Serialize(myStream, new List<Order>(orders));
                }
            }

            var finalResult = Path.GetTempFileName();
            var finalSet = new DataSet("Orders");
            finalSet.Locale = CultureInfo.InvariantCulture;

            foreach (var file in dataFiles) {
                //Read the file into the data set
                var set = new DataSet();
                set.Locale = CultureInfo.InvariantCulture;
                using (var ms = File.OpenRead(file)) {
                    set.ReadXml(ms);
                }
                //merge the file to the full data set
                finalSet.Merge(set);
                File.Delete(file);
            }

            //write out the data set
            finalSet.WriteXml(finalResult);
            return finalResult;
        }

        /// <summary>
        /// Walks the same transaction pages as the orders section a second time, this time keeping
        /// only payments and loading each one by id.
        /// </summary>
        private static string GeneratePaymentsFile() {
            var transactionSearch = new TransactionSearchOptions() {
                ItemsPerPage = 100,
                ShowHidden = true,
            };
            List<string> dataFiles = new List<string>();
            foreach (var page in PersistenceContainer.Transaction.GetEnumerableForPages(transactionSearch)) {
                var file = Path.GetTempFileName();
                dataFiles.Add(file);

                List<Payment> payments = new List<Payment>();
                foreach (var ts in page.Where(s => s.TransactionType == TransactionType.Payment)) {
                    payments.Add(PersistenceContainer.Transaction.GetPayment(ts.Id));
                }
                
                var ser = new XmlSerializer(typeof(List<Payment>));
                using (var myStream = File.Create(file)) {
                    ser.Serialize(myStream, new List<Payment>(payments));
                }
            }

            var finalResult = Path.GetTempFileName();
            var finalSet = new DataSet("Payments");
            finalSet.Locale = CultureInfo.InvariantCulture;

            foreach (var file in dataFiles) {
                //Read the file into the data set
                var set = new DataSet();
                set.Locale = CultureInfo.InvariantCulture;
                using (var ms = File.OpenRead(file)) {
                    set.ReadXml(ms);
                }
                //merge the file to the full data set
                finalSet.Merge(set);
                File.Delete(file);
            }

            //write out the data set
            finalSet.WriteXml(finalResult);
            // As with the other generators, the caller receives this temporary file and deletes it
            // after loading its root.
            return finalResult;
        }
    }
}
