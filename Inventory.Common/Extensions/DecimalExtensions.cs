using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Inventory.Common.Extensions
{
	/// <summary>
    /// Extension methods that apply to <seealso cref="decimal" />
	/// </summary>
    public static class DecimalExtensions
    {
        /// <summary>
        /// Captures the digits after the point of an invariant-culture string, so the stored scale
        /// is visible.
        /// </summary>
        private static readonly Regex DecimalPointRegex = new Regex( @"\.(\d+)" );

        /// <summary>
        /// Converts the percentage value to a string appropriate for the current user locale using decimal places
        /// to the precision with which the decimal type is set.
        /// </summary>
		public static string ToFormattedPercentageString( this decimal input )
        {
            // Uses the UI culture, not CurrentCulture.
            return ToFormattedPercentageString( input, Thread.CurrentThread.CurrentUICulture );
        }

        /// <summary>
        /// Converts the percentage value to a string using the specified culture, using decimal places
        /// to the precision with which the decimal type is set.
        /// </summary>
        /// <param name="input">The decimal value </param>
        /// <param name="culture">The <seealso cref="CultureInfo"/> that will be used to format the output string.</param>
        /// <returns></returns>
        public static string ToFormattedPercentageString( this decimal input, IFormatProvider culture )
        {
            var decimalPlaces = 0;

            // ToString using InvariantCulture to avoid having to determine decimal symbol.
            var match = DecimalPointRegex.Match( input.ToString( CultureInfo.InvariantCulture ) );
            // With no point in the string, group 1 is empty, which gives zero places.
            if ( match.Groups.Count > 1 )
            {
                var decimalPointPlaces = match.Groups[1].ToString().TrimEnd(new [] { '0' } ).Length;
                if ( decimalPointPlaces > 1 )
                {
                    // Multiplying by 100 moves two digits left of the point. For example, 0.125
                    // has 3 digits, so P1 gives 12.5 %, and 0.5 gives P0, which is 50 %. Trailing
                    // zeros are trimmed first, so 0.1250 counts as 3 digits.
                    decimalPlaces = decimalPointPlaces - 2;
                }
            }

            return input.ToString( "P" + decimalPlaces.ToString( culture ), culture );
        }

        /// <summary>
        /// Converts the currency value to a string appropriate for the current user locale using decimal places
        /// to the precision with which the decimal type is set.
        /// </summary>
        /// <param name="input">The decimal value </param>
        /// <returns></returns>
        public static string ToFormattedCurrencyString( this decimal input )
        {
            return ToFormattedCurrencyString( input, Thread.CurrentThread.CurrentUICulture );
        }

        /// <summary>
        /// Converts the currency value to a string using the specified culture, using decimal places
        /// to the precision with which the decimal type is set.
        /// </summary>
        /// <param name="input">The decimal value </param>
        /// <param name="culture">The <seealso cref="CultureInfo"/> that will be used to format the output string.</param>
        /// <returns></returns>
        public static string ToFormattedCurrencyString( this decimal input, CultureInfo culture )
        {
            // The culture's currency digits are the minimum. More are shown only when the value
            // carries extra non-zero digits. In en-US, 1.5 gives $1.50 and 1.2345 gives $1.2345.
            var decimalPlaces = culture.NumberFormat.CurrencyDecimalDigits;

            // ToString using InvariantCulture to avoid having to determine decimal symbol.
            var match = DecimalPointRegex.Match( input.ToString( CultureInfo.InvariantCulture ) );
            if ( match.Groups.Count > 1 )
            {
                var decimalPointPlaces = match.Groups[1].ToString().TrimEnd( new[] { '0' } ).Length;
                decimalPlaces = Math.Max( decimalPlaces, decimalPointPlaces);
            }

            return input.ToString( "C" + decimalPlaces.ToString( culture ), culture );
        }
    }
}
