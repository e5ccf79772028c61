/*
 * Helpers that find the block, table, cell or inline enclosing a TextPointer, plus small
 * RichTextBox conveniences. Each lookup tests only the direct children of the collection it is
 * given and returns the first match, or null.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Inventory.UI {
    public static class UIExtensions {
        public static Block BlockAtPosition(this BlockCollection blocks, TextPointer position) {
            return blocks.Where(b => b.ContainsPosition(position)).FirstOrDefault();
        }
        public static Table TableAtPosition(this BlockCollection blocks, TextPointer position) {
            // Returns null when no block holds the position or when the matching block is not a
            // Table.
            return blocks.BlockAtPosition(position) as Table;
        }
        public static Paragraph ParagraphAtPosition(this BlockCollection blocks, TextPointer position) {
            return blocks.BlockAtPosition(position) as Paragraph;
        }
        public static bool ContainsPosition(this TextElement block, TextPointer position) {
            // The test is strict on both sides, so a position equal to ContentStart or ContentEnd
            // does not count as inside the element.
            return block.ContentStart.CompareTo(position) == -1 && block.ContentEnd.CompareTo(position) == 1;
        }
        public static bool IsEmpty(this TextElement element) {
            return new TextRange(element.ContentStart, element.ContentEnd).IsEmpty;
        }
        public static TableCell CellAtPosition(this Table table, TextPointer position) {
            // The search goes down from row group to row to cell, and a miss at any level returns
            // null.
            TableRowGroup rowGroup = table.RowGroups.Where(r => r.ContainsPosition(position)).FirstOrDefault();
            if(rowGroup == null)
                return null;
            TableRow row = rowGroup.Rows.Where(r => r.ContainsPosition(position)).FirstOrDefault();
            if(row == null)
                return null;
            return row.Cells.Where(c => c.ContainsPosition(position)).FirstOrDefault();
        }
        public static Inline InlineAtPosition(this InlineCollection inlines, TextPointer position) {
            return inlines.Where(i => i.ContainsPosition(position)).FirstOrDefault();
        }
        public static TextRange All(this RichTextBox box) {
            return new TextRange(box.Document.ContentStart, box.Document.ContentEnd);
        }
        public static void ResetUndoHistory(this TextBoxBase box) {
            // In WPF, turning undo off clears the undo stack, so toggling twice empties the
            // history but leaves the original setting in place.
            bool isUndoEnabled = box.IsUndoEnabled;
            box.IsUndoEnabled = !isUndoEnabled;
            box.IsUndoEnabled = isUndoEnabled;
        }
    }
}
