using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;
using Inventory.Common.Extensions;

using c = Inventory.Common;

namespace Inventory.Program.ValueConverters
{
    /// <summary>
    /// Converts a decimal to a percentage string.
    /// </summary>
    [ValueConversion(typeof(decimal?), typeof(string))]
    public sealed class PercentageValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts a decimal value to a formatted percentage string.
        /// </summary>
        /// <param name="value">The incoming value to be converted.</param>
        /// <param name="targetType">The target type of the conversion - should be a string.</param>
        /// <param name="parameter">Additional information provided for the conversion.</param>
        /// <param name="culture">The culture for the conversion.</param>
        /// <returns>The formatted percentage, or an empty string if value is not a decimal.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of any other type, including a boxed int or double, fails the cast and
            // yields an empty string.
            var nullableValue = value as decimal?;

            if (!nullableValue.HasValue)
                return string.Empty;

            return nullableValue.Value.ToFormattedPercentageString(culture);
        }

        /// <summary>
        /// Converts a percentage string to a decimal value.
        /// </summary>
        /// <param name="value">The incoming value to be converted.</param>
        /// <param name="targetType">The target type of the conversion - should be a decimal.</param>
        /// <param name="parameter">Additional information provided for the conversion.</param>
        /// <param name="culture">The culture for the conversion.</param>
        /// <returns>The parsed percentage, or null if value is empty.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            if (string.IsNullOrWhiteSpace(stringValue))
                return null;

            // Parsing and its failure behaviour are left to the ToPercentage extension.
            return stringValue.ToPercentage(culture);
        }
    }

    /// <summary>
    /// A converter to convert values to and from a Proxy Port. This allows null values
    /// to be allowed for this value.
    /// </summary>
    [ValueConversion(typeof(int?), typeof(string))]
    public sealed class ProxyPortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-int value binds as an empty text box rather than zero.
            var nullableValue = value as int?;

            if (!nullableValue.HasValue)
                return string.Empty;

            // The port is printed with the binding culture, matching the culture used to parse it
            // back.
            return nullableValue.Value.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A failed parse overwrites parsedInt, so its starting value is not what gets returned
            // on failure.
            var stringValue = value as string;
            int parsedInt = c.PrimaryProgramOptions.Default.ProxyPort;
            // NumberStyles.None rejects signs, spaces and separators, so only plain digits are
            // accepted.
            if (int.TryParse(stringValue, System.Globalization.NumberStyles.None, culture, out parsedInt))
                return parsedInt;

            // This will revert the binding source
            return c.PrimaryProgramOptions.Default.ProxyPort;
        }
    }

    /// <summary>
    /// Maps each item status to its localized display name and back again.
    /// </summary>
    [ValueConversion(typeof(c.InventoryInformation.InventoryItemStatus), typeof(string))]
    public sealed class StatusValueConverter : IValueConverter
    {
        /// <summary>
        /// Convert throws KeyNotFoundException for any status missing from this table, so new enum
        /// members must be added here.
        /// </summary>
        private static readonly IDictionary<c.InventoryInformation.InventoryItemStatus, string> ConversionDictionary =
            new Dictionary<c.InventoryInformation.InventoryItemStatus, string>()
                {
                    {c.InventoryInformation.InventoryItemStatus.Discontinued,    c.Resources.NameResources.InventoryItemStatus_Discontinued},
                    {c.InventoryInformation.InventoryItemStatus.InStock,         c.Resources.NameResources.InventoryItemStatus_InStock},
                    {c.InventoryInformation.InventoryItemStatus.LowStock,        c.Resources.NameResources.InventoryItemStatus_LowStock},
                    {c.InventoryInformation.InventoryItemStatus.OutOfStock,      c.Resources.NameResources.InventoryItemStatus_OutOfStock},
                    {c.InventoryInformation.InventoryItemStatus.NotApplicable,   c.Resources.NameResources.InventoryItemStatus_NotApplicable},
                };

        /// <summary>
        /// Built from ConversionDictionary in the static constructor, so both tables hold the same
        /// pairs.
        /// </summary>
        private static readonly IDictionary<string, c.InventoryInformation.InventoryItemStatus> ReverseConversionDictionary = new Dictionary<string, c.InventoryInformation.InventoryItemStatus>();

        static StatusValueConverter()
        {
            foreach (var row in ConversionDictionary)
            {
                // The indexer is used instead of Add, so if two statuses share a display name the
                // later one silently wins the reverse lookup.
                ReverseConversionDictionary[row.Value] = row.Key;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a status, including null, converts to null.
            var nullableValue = value as c.InventoryInformation.InventoryItemStatus?;
            if (nullableValue.HasValue)
                return ConversionDictionary[nullableValue.Value];

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            // Text that is not an exact localized name, including one from another culture,
            // converts back to null.
            if (!string.IsNullOrEmpty(stringValue) && ReverseConversionDictionary.ContainsKey(stringValue))
                return ReverseConversionDictionary[stringValue];

            return null;
        }
    }

    [ValueConversion(typeof(string), typeof(Color))]
    public sealed class StringToColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            // Empty text gives default(Color), which is transparent black, rather than throwing.
            if (string.IsNullOrEmpty(stringValue))
                return default(Color);

            // A non-empty string that is not a known colour name or hex value makes ColorConverter
            // throw.
            return (Color)ColorConverter.ConvertFromString(stringValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var color = value as Color?;
            // Any value that is not a Color returns an empty string.
            if (!color.HasValue)
                return string.Empty;

            return color.ToString();
        }
    }
}
