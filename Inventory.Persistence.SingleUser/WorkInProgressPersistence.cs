/*
 * Keeps unsaved edits of orders, inventory items, customers and payments as XML files under one
 * directory. Each of these types has one file at the root for a model with Id 0 and a subdirectory
 * holding one file per id for edits of existing models. The generic parameter picks the lock, file
 * name and subdirectory through three private helpers, which throw NotSupportedException for any
 * other type. Every file operation runs under its type's lock, so calls on one type are serialized
 * within an instance while different types do not block each other.
 */
namespace Inventory.Persistence.SingleUser
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using Common;
    using Common.CustomerInformation;
    using Common.InventoryInformation;
    using Common.TransactionInformation;

    public sealed class WorkInProgressPersistence : IWorkInProgressPersistence
    {
        /// <summary>
        /// Root-level file names for the model of each type that has no id yet.
        /// </summary>
        public const string OrderFileName = "wip_order.xml";
        public const string ItemFileName = "wip_item.xml";
        public const string CustomerFileName = "wip_customer.xml";
        public const string PaymentFileName = "wip_payment.xml";

        /// <summary>
        /// Subdirectory names under DirectoryName, each holding one file per id.
        /// </summary>
        public const string OrderSubdirectory = "orders";
        public const string ItemSubdirectory = "items";
        public const string CustomerSubdirectory = "customer";
        public const string PaymentSubdirectory = "payment";

        /// <summary>
        /// One lock per type; they are instance fields, so they only order calls made through the
        /// same instance.
        /// </summary>
        private object _orderFileLock = new object();
        private object _itemFileLock = new object();
        private object _paymentFileLock = new object();
        private object _customerFileLock = new object();

        public WorkInProgressPersistence(string directoryName)
        {
            this.DirectoryName = directoryName;

            // The root comes first; CreateDirectory also creates missing parents, so each
            // subdirectory would be made even if the root were absent.
            var directoriesToCreate = new[]
            {
                this.DirectoryName,
                this.GetDirectoryName<Order>(),
                this.GetDirectoryName<InventoryItem>(),
                this.GetDirectoryName<Customer>(),
                this.GetDirectoryName<Payment>()
            };

            foreach (var directory in directoriesToCreate)
            {
                // Directories that already exist are left as they are.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
        }

        public string DirectoryName { get; private set; }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Stream is disposed in using.")]
        public T Get<T>() where T : IModel
        {
            // Stays default(T) when no unsaved new model is on disk.
            var model = default(T);
            lock (this.GetLock<T>())
            {
                // Only the root-level file for a model without an id is read here; the overload
                // taking an id reads the per-id files.
                if (File.Exists(this.GetFileName<T>()))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    using (var stream = File.OpenRead(this.GetFileName<T>()))
                    {
                        model = (T)serializer.Deserialize(stream);
                    }
                }
            }

            return model;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Stream is disposed in using.")]
        public void Save<T>(T model) where T : IModel
        {
            // The id decides the target: a customer with Id 0 goes to wip_customer.xml in the
            // root, one with Id 42 to customer/42.xml; File.Create overwrites an earlier file of
            // that name.
            var fileName = model.Id == 0 ? this.GetFileName<T>() : this.GetFileName<T>(model.Id);

            lock (this.GetLock<T>())
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = File.Create(fileName))
                {
                    serializer.Serialize(stream, model);
                }
            }
        }

        public void Delete<T>() where T : IModel
        {
            lock (this.GetLock<T>())
            {
                // Deleting when there is no file is not an error.
                if (File.Exists(this.GetFileName<T>()))
                {
                    File.Delete(this.GetFileName<T>());
                }
            }
        }

        public bool HasDataForNew<T>() where T : IModel
        {
            lock (this.GetLock<T>())
            {
                // True only when the root-level file for a new model of this type exists.
                return File.Exists(this.GetFileName<T>());
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Stream is disposed in using.")]
        public TModel Get<TModel>(long id) where TModel : IModel
        {
            var model = default(TModel);
            lock (this.GetLock<TModel>())
            {
                // A missing file for this id yields default(TModel) rather than an exception.
                if (File.Exists(this.GetFileName<TModel>(id)))
                {
                    var serializer = new XmlSerializer(typeof(TModel));
                    using (var stream = File.OpenRead(this.GetFileName<TModel>(id)))
                    {
                        model = (TModel)serializer.Deserialize(stream);
                    }
                }
            }

            return model;
        }

        public void Delete<TModel>(long id) where TModel : IModel
        {
            lock (this.GetLock<TModel>())
            {
                if (File.Exists(this.GetFileName<TModel>(id)))
                {
                    File.Delete(this.GetFileName<TModel>(id));
                }
            }
        }

        public bool HasAnyDataForExisting()
        {
            // Types are checked in this order and the first with data ends the check, so later
            // subdirectories are not read.
            return this.HasDataForExisting<Order>()
                || this.HasDataForExisting<InventoryItem>()
                || this.HasDataForExisting<Customer>()
                || this.HasDataForExisting<Payment>();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The stream in the inside loop is disposed in using.")]
        public IEnumerable<IModel> AllExistingData()
        {
            // Matches names ending in xml, case-sensitively and without requiring a dot: 42.xml
            // matches, while 42.XML and notes.txt do not.
            var dataFileNameRegex = new Regex(@"xml$");
            // Lazy iterator: nothing is read until enumeration starts. Each type's lock is taken
            // before its first file and held until the enumerator moves past that type's last file
            // or is disposed, so callers should finish or dispose the enumeration promptly.
            lock (this.GetLock<Order>())
            {
                var serializer = new XmlSerializer(typeof(Order));
                // Only files directly in the type's subdirectory are listed, and each is
                // deserialized as that type.
                foreach (var orderFileName in Directory.EnumerateFiles(this.GetDirectoryName<Order>()))
                {
                    if (dataFileNameRegex.IsMatch(orderFileName))
                    {
                        using (var stream = File.OpenRead(orderFileName))
                        {
                            yield return (Order)serializer.Deserialize(stream);
                        }
                    }
                }
            }

            // Items, then customers, then payments follow the same pattern, each under its own
            // lock.
            lock (this.GetLock<InventoryItem>())
            {
                var serializer = new XmlSerializer(typeof(InventoryItem));
                foreach (var itemFileName in Directory.EnumerateFiles(this.GetDirectoryName<InventoryItem>()))
                {
                    if (dataFileNameRegex.IsMatch(itemFileName))
                    {
                        using (var stream = File.OpenRead(itemFileName))
                        {
                            yield return (InventoryItem)serializer.Deserialize(stream);
                        }
                    }
                }
            }

            lock (this.GetLock<Customer>())
            {
                var serializer = new XmlSerializer(typeof(Customer));
                foreach (var customerFileName in Directory.EnumerateFiles(this.GetDirectoryName<Customer>()))
                {
                    if (dataFileNameRegex.IsMatch(customerFileName))
                    {
                        using (var stream = File.OpenRead(customerFileName))
                        {
                            yield return (Customer)serializer.Deserialize(stream);
                        }
                    }
                }
            }

            lock (this.GetLock<Payment>())
            {
                var serializer = new XmlSerializer(typeof(Payment));
                foreach (var paymentFileName in Directory.EnumerateFiles(this.GetDirectoryName<Payment>()))
                {
                    if (dataFileNameRegex.IsMatch(paymentFileName))
                    {
                        using (var stream = File.OpenRead(paymentFileName))
                        {
                            yield return (Payment)serializer.Deserialize(stream);
                        }
                    }
                }
            }
        }

        private bool HasDataForExisting<TModel>() where TModel : IModel
        {
            lock (this.GetLock<TModel>())
            {
                // Counts every file, in nested folders too and whatever its name.
                var dataDirectory = new DirectoryInfo(this.GetDirectoryName<TModel>());
                return dataDirectory.GetFiles("*", SearchOption.AllDirectories).Length > 0;
            }
        }

        private object GetLock<T>()
        {
            // Only an exact type match counts; a subclass of one of these types throws like any
            // other type.
            if (typeof(T) == typeof(Order))
            {
                return _orderFileLock;
            }

            if (typeof(T) == typeof(InventoryItem))
            {
                return _itemFileLock;
            }

            if (typeof(T) == typeof(Customer))
            {
                return _customerFileLock;
            }

            if (typeof(T) == typeof(Payment))
            {
                return _paymentFileLock;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Root-level path for a type's model without an id; these files sit beside the per-type
        /// subdirectories, not in them.
        /// </summary>
        private string GetFileName<T>()
        {
            if (typeof(T) == typeof(Order))
            {
                return Path.Combine(this.DirectoryName, OrderFileName);
            }

            if (typeof(T) == typeof(InventoryItem))
            {
                return Path.Combine(this.DirectoryName, ItemFileName);
            }

            if (typeof(T) == typeof(Customer))
            {
                return Path.Combine(this.DirectoryName, CustomerFileName);
            }

            if (typeof(T) == typeof(Payment))
            {
                return Path.Combine(this.DirectoryName, PaymentFileName);
            }

            throw new NotSupportedException();
        }

        private string GetFileName<T>(long id)
        {
            // The invariant culture keeps ids as plain digits, so 42 becomes 42.xml and -3 becomes
            // -3.xml.
            var fileName = string.Format(CultureInfo.InvariantCulture, "{0}.xml", id);
            return Path.Combine(this.GetDirectoryName<T>(), fileName);
        }

        private string GetDirectoryName<T>()
        {
            if (typeof(T) == typeof(Order))
            {
                return Path.Combine(this.DirectoryName, OrderSubdirectory);
            }

            if (typeof(T) == typeof(InventoryItem))
            {
                return Path.Combine(this.DirectoryName, ItemSubdirectory);
            }

            if (typeof(T) == typeof(Customer))
            {
                return Path.Combine(this.DirectoryName, CustomerSubdirectory);
            }

            if (typeof(T) == typeof(Payment))
            {
                return Path.Combine(this.DirectoryName, PaymentSubdirectory);
            }

            throw new NotSupportedException();
        }
    }
}
