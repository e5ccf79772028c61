using System;
using System.Globalization;

namespace Inventory.Common
{
	/// <summary>
	/// No stored item has the given id.
	/// </summary>
	public class ItemNotFoundException : ArgumentException
	{
		public ItemNotFoundException(long id)
			: base(string.Format(CultureInfo.InvariantCulture, "Item not found: {0}", id))
		{
		}
	}
}
