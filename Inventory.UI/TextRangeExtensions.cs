/*
 * Serializes a TextRange in a given data format, such as XAML, and returns the result as a string.
 */
using System.IO;
using System.Windows.Documents;

namespace Inventory.UI {
    public static class TextRangeExtensions {
        public static string AsFormattedString(this TextRange range, string dataFormat) {
            string result = string.Empty;
            Stream stream = null;
            try {
                stream = new MemoryStream();
                range.Save(stream, dataFormat);
                stream.Seek(0, SeekOrigin.Begin);
                using(StreamReader reader = new StreamReader(stream)) {
                    // The reader now owns and disposes the stream, so clearing it stops the
                    // finally block from disposing it a second time.
                    stream = null;
                    result = reader.ReadToEnd();
                }
            } finally {
                if(stream != null)
                    stream.Dispose();
            }
            return result;
        }
    }
}
