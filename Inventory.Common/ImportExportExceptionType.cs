/*
 * Categories of failure carried by ImportExportException.
 */
namespace Inventory.Common
{
    public enum ImportExportExceptionType
    {
        FileInput, FileOutput, Data, SpilloverDirectoryAccessError
    }
}
