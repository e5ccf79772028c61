/*
 * Describes a single add, update or delete and can only be built through the three factory
 * methods, because the constructor is private. Each factory stamps the local time and sets a
 * private change kind that the Represents properties report.
 */
using System;

namespace Inventory.Common
{
    public sealed class PersistenceChangedEventArgs<T> : EventArgs
    {
        private PersistenceChangeType _changeType;

        private PersistenceChangedEventArgs() { }

        public static PersistenceChangedEventArgs<T> GenerateArgsForAdd(T newItem)
        {
            // An add carries only NewData, so OldData stays default(T).
            return new PersistenceChangedEventArgs<T>() { NewData = newItem, ChangedDateTime = DateTime.Now, _changeType = PersistenceChangeType.Add };
        }

        public static PersistenceChangedEventArgs<T> GenerateArgsForUpdate(T originalItem, T updatedItem)
        {
            // An update carries both the item before the change and the item after it.
            return new PersistenceChangedEventArgs<T>() { OldData = originalItem, NewData = updatedItem, ChangedDateTime = DateTime.Now, _changeType = PersistenceChangeType.Update };
        }

        public static PersistenceChangedEventArgs<T> GenerateArgsForDelete(T deletedItem)
        {
            // A delete carries only OldData, so NewData stays default(T).
            return new PersistenceChangedEventArgs<T>() { OldData = deletedItem, ChangedDateTime = DateTime.Now, _changeType = PersistenceChangeType.Delete };
        }

        public bool RepresentsUpdate
        {
            get { return this._changeType == PersistenceChangeType.Update; }
        }

        public bool RepresentsAdd
        {
            get { return this._changeType == PersistenceChangeType.Add; }
        }

        public bool RepresentsDelete
        {
            get { return this._changeType == PersistenceChangeType.Delete; }
        }

        public T OldData { get; private set; }
        public T NewData { get; private set; }
        public DateTime ChangedDateTime { get; private set; }
    }
}
