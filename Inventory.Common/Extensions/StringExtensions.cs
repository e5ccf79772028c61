using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Inventory.Common.Extensions
{
	/// <summary>
    /// Extension methods that apply to <seealso cref="string" />
	/// </summary>
    public static class StringExtensions
    {
        private static readonly Regex PercentRegex = new Regex( @"(\d+[.,]?\d*)\s*%" );

		/// <summary>
        /// Converts the string to a decimal percentage between 0 and 1 or null using the specified culture.
	    /// </summary>
		/// <exception cref="ArgumentNullException">Thrown when input is null.</exception>
        public static decimal? ToPercentage( this string input, IFormatProvider culture  )
        {
            // A null input throws ArgumentNullException from Match. With %, the first digit run
            // before the sign is parsed with culture and divided by 100, so "12.5 %" gives 0.125.
            var match = PercentRegex.Match( input );
            if ( match.Groups.Count > 1 )
            {
                return decimal.Parse( match.Groups[ 1 ].Value, culture ) / 100.0M;
            }
            decimal value;
            // Without %, the number is returned undivided and parsed with the current culture.
            if ( decimal.TryParse( input, out value ) )
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Converts the string to a decimal value or null using the specified culture.
        /// </summary>
        public static decimal? ToCurrency( this string input, IFormatProvider culture )
        {
    		decimal value;
            // Currency style accepts the culture's symbol, group separators and parentheses for
            // negatives.
            if ( decimal.TryParse( input, NumberStyles.Currency, culture, out value ) )
            {
                return value;
            }
            return null;
        }
	}
}
