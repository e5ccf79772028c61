/*
 * Declares a file format that reads a file into an InventoryImportDocument and exports inventory
 * limited to the given item properties.
 */
using System.Collections.Generic;
using System.Reflection;
using Inventory.Common.InventoryInformation.Import;

namespace Inventory.Common.InventoryInformation
{
    public interface IInventoryFormat
    {
        InventoryImportDocument GetImportDocument(string inputFileName);
        void DoExport(IInventoryPersistence inventory, string outputFileName, IList<PropertyInfo> itemPropertiesToExport);
    }
}
