/*
 * Holds one open SQLite connection and three commands built on it for the life of a batch, so
 * repeated adds, updates and lookups reuse them. The constructor opens the connection and has the
 * parent persistence create get, insert and update commands bound to it. Each operation hands the
 * matching command to a parent method that runs it, and Dispose tears this down with the commands
 * before the connection.
 */
namespace Inventory.Persistence.SingleUser.Batch
{
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Diagnostics.CodeAnalysis;
    using Common;
    using Common.InventoryInformation;

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Dispose is overriden to handle the appropriate disposing.")]
    internal sealed class InventoryBatchPersistence : InventoryBatchPersistenceBase
    {
        /// <summary>
        /// Keys into _commands; each names the one command the constructor stores for it.
        /// </summary>
        private const string GetCommand = "GET";
        private const string InsertCommand = "INSERT";
        private const string UpdateCommand = "UPDATE";

        private SQLiteConnection _connection;
        private IDictionary<string, SQLiteCommand> _commands;
        private InventoryPersistence _parentPersistence;

        private bool _disposed;

        public InventoryBatchPersistence(InventoryPersistence parentPersistence)
            : base(parentPersistence)
        {
            _parentPersistence = parentPersistence;
            _connection = new SQLiteConnection(_parentPersistence.ConnectionString);
            // The connection stays open until Dispose, so every command built below runs on this
            // same connection.
            _connection.Open();

            _commands = new Dictionary<string, SQLiteCommand>();
            _commands[GetCommand] = _parentPersistence.GetItemCommand(_connection);
            _commands[InsertCommand] = _parentPersistence.InsertCommand(_connection);
            _commands[UpdateCommand] = _parentPersistence.UpdateCommand(_connection);
        }

        protected override long AddBase(InventoryItem item)
        {
            return _parentPersistence.DoInsert(_commands[InsertCommand], item);
        }

        protected override void UpdateBase(InventoryItem item)
        {
            _parentPersistence.DoUpdate(_commands[UpdateCommand], item);
        }

        public override InventoryItem Get(long itemId)
        {
            var item = _parentPersistence.GetItemUsingCommand(_commands[GetCommand], itemId);
            // The parent yields null when no row has this id; turning that into
            // ItemNotFoundException means callers never get null back.
            if (item == null)
            {
                throw new ItemNotFoundException(itemId);
            }

            return item;
        }

        protected override void Dispose(bool disposing)
        {
            // _disposed makes a second Dispose do nothing; with disposing false nothing is
            // released and the flag stays unset.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Commands are disposed and the dictionary cleared before the connection is
                    // closed, since each command is bound to it.
                    foreach (var command in _commands.Values)
                    {
                        command.Dispose();
                    }

                    _commands.Clear();

                    _connection.Close();
                    _connection.Dispose();

                    base.Dispose(disposing);

                    _disposed = true;
                }
            }
        }
    }
}
