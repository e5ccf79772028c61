/*
 * Internal set of three change kinds: add, delete, update.
 */
namespace Inventory.Common
{
    internal enum PersistenceChangeType
    {
        Add, Delete, Update
    }
}
