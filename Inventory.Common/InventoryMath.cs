/*
 * Rounds decimals by a chosen strategy and counts pages by ceiling division. The two directional
 * helpers scale by a power of ten, cut toward or away from zero, then scale back.
 */
using System;

namespace Inventory.Common
{
	public static class InventoryMath
	{
		public static decimal Round(decimal input, int decimals, RoundingType roundingStrategy)
		{
			switch (roundingStrategy)
			{
				case RoundingType.RoundDown:
					return RoundDown(input, decimals);
				case RoundingType.RoundUp:
					return RoundUp(input, decimals);
				case RoundingType.RoundUpHalf:
					return RoundUpHalf(input, decimals);
				default :
					// Any RoundingType value without a case here throws.
					throw new NotImplementedException();
			}
		}

		public static long NumberOfPages(long numberOfItems, long itemsPerPage)
		{
			if (numberOfItems < 0)
			{
				throw new ArgumentException("msg", "numberOfItems");
			}

			if (itemsPerPage <= 0)
			{
				throw new ArgumentException("msg", "itemsPerPage");
			}

			if (numberOfItems == 0)
			{
				return 0;
			}

			// Ceiling division: 25 items at 10 per page gives 2 with remainder 5, so 3 pages.
			long result = numberOfItems / itemsPerPage;
			if (numberOfItems % itemsPerPage != 0)
			{
				result += 1;
			}

			return result;
		} 

		#region Rounding Logic

		private static decimal RoundDown(decimal input, int decimals)
		{
			var factor = (long)Math.Pow(10, decimals);

			// Moves toward zero: -1.239 at 2 decimals becomes -123.9, ceiling -123, giving -1.23.
			return input > 0 ? 
				Math.Floor(input * factor) / factor : 
				Math.Ceiling(input * factor) / factor;
		}
		
		private static decimal RoundUp(decimal input, int decimals)
		{
			var factor = (long) Math.Pow(10, decimals);

			// Moves away from zero: 1.231 at 2 decimals becomes 123.1, ceiling 124, giving 1.24.
			return input > 0
				? Math.Ceiling(input * factor)/factor
				: Math.Floor(input*factor)/factor;
		}

		private static decimal RoundUpHalf(decimal input, int decimals)
		{
			// Midpoints go away from zero, so 2.345 at 2 decimals gives 2.35.
			return Math.Round(input, decimals, MidpointRounding.AwayFromZero);
		}
		#endregion
	}
}
