/*
 * Picks a row style for inventory data grids from each item's status. The constructor reads the
 * program and WPF interface options once, so an existing selector does not see later option
 * changes. SelectStyle builds a new DataGridRow style for each item, with background and
 * foreground brushes from the two Determine methods; items that are not InventoryItem get the base
 * style. Discontinued items always use their configured colors, while low-stock and out-of-stock
 * colors apply only when quantity tracking is on; other rows use the system window colors.
 */
using Inventory.Common;
using Inventory.Common.InventoryInformation;
using Inventory.Common.InventoryInformation.Check;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Provides styles for the rows of inventory item data grids, using the UI colors defined in the program options.
    /// </summary>
    internal sealed class InventoryStyleSelector : StyleSelector
    {
        public InventoryStyleSelector()
        {
            _programOptions = PersistenceContainer.Options.GetPrimaryProgramOptions();
            _interfaceOptions = PersistenceContainer.Options.GetWpfOptions();
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            InventoryItem itemAsInventoryItem = item as InventoryItem;
            // Anything that is not an InventoryItem is left to the base StyleSelector.
            if (itemAsInventoryItem == null)
                return base.SelectStyle(item, container);

            Color background = DetermineBackgroundColor(itemAsInventoryItem);
            Color foreground = DetermineForegroundColor(itemAsInventoryItem);

            // A new Style and new brushes are created on each call, one per row request.
            return new Style
            {
                TargetType = typeof(DataGridRow),
                Setters =
                {
                        new Setter
                        {
                            Property = DataGridRow.BackgroundProperty,
                            Value = new SolidColorBrush(background)
                        },

                        new Setter
                        {
                            Property = DataGridRow.ForegroundProperty,
                            Value = new SolidColorBrush(foreground)
                        }
                    }
            };
        }

        /// <summary>Determines the proper background color for an inventory item's row in a data grid.</summary>
        private Color DetermineBackgroundColor(InventoryItem i)
        {
            bool doQuantitiesMatter = _programOptions.TrackInventoryQuantities;
            string colorText = string.Empty;

            // Discontinued is checked first and does not depend on quantity tracking, so it
            // outranks the stock states.
            if (i.Status == InventoryItemStatus.Discontinued)
                colorText = _interfaceOptions.DiscontinuedBackgroundColorText;
            else if (i.Status == InventoryItemStatus.LowStock && doQuantitiesMatter)
                colorText = _interfaceOptions.LowStockBackgroundColorText;
            else if (i.Status == InventoryItemStatus.OutOfStock && doQuantitiesMatter)
                colorText = _interfaceOptions.OutOfStockBackgroundColorText;
            else
                colorText = SystemColors.WindowBrush.Color.ToString(CultureInfo.InvariantCulture);

            // The fallback is the system color written as text in the invariant culture, so every
            // branch goes through the same parse; color text that ColorConverter cannot parse
            // makes this call throw.
            return (Color)ColorConverter.ConvertFromString(colorText);
        }

        /// <summary>Determines the proper foreground color for an inventory item's row in a data grid.</summary>
        private Color DetermineForegroundColor(InventoryItem i)
        {
            bool doQuantitiesMatter = _programOptions.TrackInventoryQuantities;
            string colorText = string.Empty;

            if (i.Status == InventoryItemStatus.Discontinued)
                colorText = _interfaceOptions.DiscontinuedForegroundColorText;
            else if (i.Status == InventoryItemStatus.LowStock && doQuantitiesMatter)
                colorText = _interfaceOptions.LowStockForegroundColorText;
            else if (i.Status == InventoryItemStatus.OutOfStock && doQuantitiesMatter)
                colorText = _interfaceOptions.OutOfStockForegroundColorText;
            else
                colorText = SystemColors.WindowTextBrush.Color.ToString(CultureInfo.InvariantCulture);

            // Follows the same order and parsing as the background, using the system window text
            // color as the fallback.
            return (Color)ColorConverter.ConvertFromString(colorText);
        }

        #region Fields
        /// <summary>
        /// Both option sets are read once in the constructor and never refreshed.
        /// </summary>
        WpfInterfaceOptions _interfaceOptions;
        PrimaryProgramOptions _programOptions;
        #endregion
    }
}
