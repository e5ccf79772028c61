/*
 * Passes persistence change arguments to PersistenceChanged subscribers with itself as sender, and
 * raises nothing when none exist.
 */
using System;

namespace Inventory.Common
{
	public sealed class PersistenceChangedNotifier<T>
	{
		public PersistenceChangedNotifier()
		{
		}

		public void Notify(PersistenceChangedEventArgs<T> args)
		{
			var handler = PersistenceChanged;
			if (handler != null) { handler(this, args); }
		}

		public event EventHandler<PersistenceChangedEventArgs<T>> PersistenceChanged;
	}
}
