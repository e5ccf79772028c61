/*
 * Returns a TextRange that spans a FlowDocument's whole content, from start to end.
 */
using System.Windows.Documents;

namespace Inventory.UI {
    public static class FlowDocumentExtensions {
        public static TextRange All(this FlowDocument doc) {
            return new TextRange(doc.ContentStart, doc.ContentEnd);
        }
    }
}
