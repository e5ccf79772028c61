/*
 * Builds a printable FlowDocument from XAML text, given as one string or as a sequence of pages,
 * and sizes its pages from a PageMediaSize. In the multi-page path, each page is loaded into its
 * own document and then copied as XAML onto the end of this one, with a page break marked at the
 * join.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace Inventory.UI {
    public class PrintableFlowDocument : FlowDocument {
        public PrintableFlowDocument(string rawXamlInput, PageMediaSize pageSize) {
            // The string is encoded as UTF-8 bytes and then parsed as XAML into the empty
            // document.
            using(Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(rawXamlInput))) {
                new TextRange(ContentStart, ContentEnd).Load(stream, DataFormats.Xaml);
            }
            // A missing width or height becomes 0, and an infinite ColumnWidth keeps the content
            // in one column across the page.
            PageWidth = pageSize.Width.GetValueOrDefault();
            PageHeight = pageSize.Height.GetValueOrDefault();
            ColumnWidth = double.PositiveInfinity;
        }
        public PrintableFlowDocument(IEnumerable<string> rawXamlInputPages, PageMediaSize pageSize) {
            foreach(var page in rawXamlInputPages) {
                using(Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(page))) {
                    var doc = new FlowDocument();
                    new TextRange(doc.ContentStart, doc.ContentEnd).Load(stream, DataFormats.Xaml);
                    doc.Blocks.Add(new Paragraph());
                    AddDocument(doc);
                }
            }
            PageWidth = pageSize.Width.GetValueOrDefault();
            PageHeight = pageSize.Height.GetValueOrDefault();
            ColumnWidth = double.PositiveInfinity;
        }

        public DocumentPaginator DocumentPaginator {
            get { return ((IDocumentPaginatorSource)this).DocumentPaginator; }
        }

        void AddDocument(FlowDocument document) {
            // This is the index of the block that was last before the load; for the first page it
            // is -1, so no break is set then.
            int lastInsertedBlockIndex = Blocks.Count - 1;
            using(var stream = new MemoryStream()) {
                new TextRange(document.ContentStart, document.ContentEnd).Save(stream, DataFormats.Xaml);
                stream.Seek(0, SeekOrigin.Begin);
                new TextRange(ContentEnd, ContentEnd).Load(stream, DataFormats.Xaml);
            }
            if(lastInsertedBlockIndex >= 0)
                (((IList)Blocks)[lastInsertedBlockIndex] as Block).BreakPageBefore = true;
        }
    }
}
