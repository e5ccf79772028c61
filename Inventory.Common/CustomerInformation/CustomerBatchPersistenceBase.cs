using System;
using System.ComponentModel;
using Inventory.Common.Extensions;

namespace Inventory.Common.CustomerInformation
{
	/// <summary>
	///     Defines a persistence store for <see cref="Customer" /> instances.
	/// </summary>
	public abstract class CustomerBatchPersistenceBase : ICustomerBatchPersistence, IDisposable
	{
		// ReSharper disable once InconsistentNaming
		private bool _disposed;
		/// <summary>
		/// Category 1 is read once, here. Every new customer saved without a category gets this
		/// same instance.
		/// </summary>
		private CustomerCategory _defaultCustomerCategory;

		protected CustomerBatchPersistenceBase(ICustomerPersistence parent)
		{
			Parent = parent;
			// The parent must already be able to return category 1 at construction time, because
			// the default is never looked up again.
			_defaultCustomerCategory = parent.GetCategory(1);
		}

		/// <summary>
		/// Provides the underlying implementation for adding a new customer in <see cref="Save"/>
		/// </summary>
		/// <param name="item">The customer to be added</param>
		/// <returns>The unique identifier of the customer</returns>
		protected abstract long AddBase(Customer item);

		/// <summary>
		///     Saves the specified customer.
		/// </summary>
		/// <param name="customer">The customer to be saved.</param>
		/// <exception cref="ObjectValidationException">customer fails validation.</exception>
		/// <exception cref="ArgumentException">
		///     customer has a category that has not been added yet.
		///     <para>-or-</para>
		///     <para>
		///         customer is an existing customer and <see cref="Customer.AccountBalance" /> does
		///         not match the value in persistence.
		///     </para>
		/// </exception>
		public void Save(Customer customer)
		{
			// Validate input parameters.
			customer.Validate();

			// Set customer category on new customers.
			if (customer.Category == null)
			{
				customer.Category = _defaultCustomerCategory;
			}
			else if (customer.Category.Id == 0)
			{
				// A category whose Id is still zero has not been added, so the customer is
				// rejected. This includes CustomerCategory.Default, which never sets an Id.
				throw new ArgumentException("Please add the customer category before assigning that category to a customer.", "customer");
			}

			// Create a new customer
			if (customer.Id == 0)
			{
				customer.LastModified = DateTime.Now;

				// Id is zero only until this point. The id returned by AddBase is written back, so
				// the add notification and any later Save treat the customer as existing.
				customer.Id = AddBase(customer);

				// Raise persistence notification
				Parent.CustomerChangedNotifier.Notify(PersistenceChangedEventArgs<Customer>.GenerateArgsForAdd(customer));
			}
			// Update existing customer record
			else
			{
				// Check for unauthorized changes to account balance.
				Customer current = Get(customer.Id);
				// Balance changes are refused here. Any difference from the stored value aborts
				// the save before LastModified or storage is touched.
				if (current.AccountBalance != customer.AccountBalance)
				{
					throw new ArgumentException("Update(Customer) cannot update account balance", "customer");
				}

				customer.LastModified = DateTime.Now;

				// current was read before the update, so the notification below carries the stored
				// state alongside the new one.
				UpdateBase(customer);

				// Raise persistence notification
				Parent.CustomerChangedNotifier.Notify(PersistenceChangedEventArgs<Customer>.GenerateArgsForUpdate(current, customer));
			}
		}

		/// <summary>
		/// Provides the underlying implementation for updating an existing customer in <see cref="Save"/>
		/// </summary>
		/// <param name="item">The item to be updated.</param>
		protected abstract void UpdateBase(Customer item);

		/// <summary>
		/// The represents the interface that owns this instance of a <see cref="CustomerBatchPersistenceBase"/>.
		/// </summary>
		public ICustomerPersistence Parent { get; private set; }

		public abstract Customer Get(long itemId);
		public abstract CustomerSummary GetSummary(long customerId);

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already run, so a finalizer would have nothing left to do.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the unmanaged resources used by this instance and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
			}
		}
	}
}
