/*
 * Keeps one SQLite connection open for the object's lifetime and prepares each customer-related
 * command on it once, so repeated adds, updates and reads in a batch reuse the same command
 * objects. The commands come from a parent CustomerPersistence, which also runs the inserts and
 * updates and reads the rows; this class only picks which cached command to pass and in what
 * order. Add inserts the customer row and then its child rows under the new id. Update rewrites
 * the customer row, inserts or updates each child collection, then deletes leftover children. Get
 * reads the customer, then its category, addresses, emails and phones.
 */
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Persistence;
using System;
using System.Data.SQLite;
using System.Collections.Generic;

namespace Inventory.Persistence.SingleUser.Batch
{
    internal sealed class CustomerBatchPersistence : CustomerBatchPersistenceBase
    {
        #region Constants
        /// <summary>
        /// These strings are used only as keys into _commands and are never sent to the database.
        /// </summary>
        const string GetCustomerCommand = "GET_CUSTOMER";
        const string InsertCustomerCommand = "INSERT_CUSTOMER";
        const string UpdateCustomerCommand = "UPDATE_CUSTOMER";
        const string GetAddressCommand = "GET_ADDRESS";
        const string InsertAddressCommand = "INSERT_ADDRESS";
        const string UpdateAddressCommand = "UPDATE_ADDRESS";
        const string GetEmailCommand = "GET_EMAIL";
        const string InsertEmailCommand = "INSERT_EMAIL";
        const string UpdateEmailCommand = "UPDATE_EMAIL";
        const string GetPhoneCommand = "GET_PHONE";
        const string InsertPhoneCommand = "INSERT_PHONE";
        const string UpdatePhoneCommand = "UPDATE_PHONE";
        const string GetSummaryCommand = "GET_SUMMARY";
        #endregion
        /// <summary>
        /// Filled once in the constructor, with one command bound to _connection for each key
        /// constant above.
        /// </summary>
        IDictionary<string, SQLiteCommand> _commands;
        SQLiteConnection _connection;
        CustomerPersistence _parentPersistence;
        bool _disposed;

        public CustomerBatchPersistence(CustomerPersistence parentPersistence)
            : base(parentPersistence)
        {
            _parentPersistence = parentPersistence;
            // The connection is opened here and closed only in Dispose, so the object holds a live
            // connection from construction onward.
            _connection = new SQLiteConnection(_parentPersistence.ConnectionString);
            _connection.Open();

            _commands = new Dictionary<string, SQLiteCommand>();

            // Read commands come from static members of CustomerPersistence, while the insert,
            // update and summary commands come from the parent instance.
            _commands[GetCustomerCommand] = CustomerPersistence.GetCustomerCommand(_connection);
            _commands[InsertCustomerCommand] = _parentPersistence.InsertCommand(_connection);
            _commands[UpdateCustomerCommand] = _parentPersistence.UpdateCommand(_connection);

            _commands[GetAddressCommand] = CustomerPersistence.GetAddressesCommand(_connection);
            _commands[GetEmailCommand] = CustomerPersistence.GetEmailsCommand(_connection);
            _commands[GetPhoneCommand] = CustomerPersistence.GetPhoneNumbersCommand(_connection);


            _commands[InsertAddressCommand] = _parentPersistence.InsertAddressCommand(_connection);
            _commands[InsertEmailCommand] = _parentPersistence.InsertEmailCommand(_connection);
            _commands[InsertPhoneCommand] = _parentPersistence.InsertPhoneCommand(_connection);

            _commands[UpdateAddressCommand] = _parentPersistence.UpdateAddressCommand(_connection);
            _commands[UpdateEmailCommand] = _parentPersistence.UpdateEmailCommand(_connection);
            _commands[UpdatePhoneCommand] = _parentPersistence.UpdatePhoneCommand(_connection);

            _commands[GetSummaryCommand] = _parentPersistence.GetSummaryCommand(_connection);
        }

        protected override long AddBase(Customer item)
        {
            // The customer id must exist before the loops because each child row is inserted with
            // it as the parent id. Each child's Id is then overwritten with its new row id, so a
            // later UpdateBase treats it as an existing row.
            long id = _parentPersistence.DoInsert(_commands[InsertCustomerCommand], item);
            foreach (CustomerEmailAddress address in item.EmailAddresses)
            {
                address.Id = _parentPersistence.DoInsert(_commands[InsertEmailCommand], id, address);
            }
            foreach (CustomerPhoneNumber number in item.PhoneNumbers)
            {
                number.Id = _parentPersistence.DoInsert(_commands[InsertPhoneCommand], id, number);
            }
            foreach (CustomerAddress address in item.Addresses)
            {
                address.Id = _parentPersistence.DoInsert(_commands[InsertAddressCommand], id, address);
            }
            return id;
        }


        protected override void UpdateBase(Customer item)
        {
            _parentPersistence.DoUpdate(_commands[UpdateCustomerCommand], item);

            foreach (CustomerPhoneNumber number in item.PhoneNumbers)
            {
                // Id 0 marks a child that has not been saved. A number added after loading has Id
                // 0, so it is inserted under item.Id and receives its new id. A number with Id 12
                // is updated in place.
                if (number.Id == 0)
                {
                    number.Id = _parentPersistence.DoInsert(_commands[InsertPhoneCommand], item.Id, number);
                }
                else
                {
                    _parentPersistence.DoUpdate(_commands[UpdatePhoneCommand], number);
                }
            }

            // This runs after the loop, so the phone collection already carries the ids assigned
            // above. It uses the connection directly rather than a cached command.
            CustomerPersistence.DeleteOldPhoneNumbers(item, _connection);

            foreach (CustomerEmailAddress address in item.EmailAddresses)
            {
                if (address.Id == 0)
                {
                    address.Id = _parentPersistence.DoInsert(_commands[InsertEmailCommand], item.Id, address);
                }
                else
                {
                    _parentPersistence.DoUpdate(_commands[UpdateEmailCommand], address);
                }
            }

            CustomerPersistence.DeleteOldEmails(item, _connection);

            foreach (CustomerAddress address in item.Addresses)
            {
                if (address.Id == 0)
                {
                    address.Id = _parentPersistence.DoInsert(_commands[InsertAddressCommand], item.Id, address);
                }
                else
                {
                    _parentPersistence.DoUpdate(_commands[UpdateAddressCommand], address);
                }
            }

            CustomerPersistence.DeleteOldAddresses(item, _connection);
        }



        public override Customer Get(long itemId)
        {
            Customer result = null;
            long categoryId = 0;
            // The category arrives only as an id through the out parameter, so the returned
            // customer has no Category set yet.
            result = CustomerPersistence.GetCustomerUsingCommand(_commands[GetCustomerCommand], itemId, out categoryId);

            if (result == null)
            {
                throw new ItemNotFoundException(itemId);
            }

            // The category is resolved through the parent. A missing category is reported as a bad
            // itemId argument rather than as not found.
            result.Category = _parentPersistence.GetCategory(categoryId);
            if (result.Category == null)
            {
                throw new ArgumentException("Specified customer has invalid Category ID", "itemId");
            }


            // Child rows are appended to the result's existing collections, not assigned in place
            // of them.
            IEnumerable<CustomerAddress> addresses = CustomerPersistence.GetAddressesUsingCommand(_commands[GetAddressCommand], itemId);
            foreach (CustomerAddress address in addresses)
            {
                result.Addresses.Add(address);
            }


            IEnumerable<CustomerEmailAddress> emails = CustomerPersistence.GetEmailsUsingCommand(_commands[GetEmailCommand], itemId);
            foreach (CustomerEmailAddress email in emails)
            {
                result.EmailAddresses.Add(email);
            }

            IEnumerable<CustomerPhoneNumber> numbers = CustomerPersistence.GetPhoneNumbersUsingCommand(_commands[GetPhoneCommand], itemId);
            foreach (CustomerPhoneNumber number in numbers)
            {
                result.PhoneNumbers.Add(number);
            }

            return result;
        }

        public override CustomerSummary GetSummary(long customerId)
        {
            // A null result means no customer has this id, and it is reported with the same
            // ItemNotFoundException that Get uses.
            CustomerSummary result = CustomerPersistence.GetSummaryUsingCommand(_commands[GetSummaryCommand], customerId);

            if (result == null)
            {
                throw new ItemNotFoundException(customerId);
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls a no-op. It is set only in the disposing branch, so a
            // call with false changes nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (SQLiteCommand command in _commands.Values)
                    {
                        command.Dispose();
                    }
                    // The dictionary is cleared after each command is disposed, so it no longer
                    // holds disposed commands.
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
