using Inventory.Common;
using System.Reflection;
using System.Windows;

namespace Inventory.Program.Extensions
{
    /// <summary>
    /// Contains extension methods for the IOptionsPersistence interface.
    /// </summary>
    public static class IOptionsPersistenceExtensions
    {
        /// <summary>
        /// Returns true if the application should use high contrast colors; otherwise
        /// default colors should be used.
        /// </summary>
        public static bool UseHighContrastColors(this IOptionsPersistence optionsPersistence)
        {
            // True if either the application option or the system high-contrast setting is on.
            return optionsPersistence.GetWpfOptions().HighContrast
                       || SystemParameters.HighContrast;
        }

        /// <summary>
        /// Disables the specified warning dialog boxes from appearing in the future.
        /// </summary>
        public static void DisableWarning(this IOptionsPersistence optionsPersistence, string propertyName)
        {
            // The name must match a property on WpfInterfaceOptions. An unknown name yields a null
            // property.
            DisableWarning(optionsPersistence, typeof(WpfInterfaceOptions).GetProperty(propertyName));
        }

        /// <summary>
        /// Disables the specified warning dialog boxes from appearing in the future.
        /// Sets the specified property to false on the WpfInterfaceOptions type, 
        /// then saves the options object.
        /// </summary>
        public static void DisableWarning(this IOptionsPersistence optionsPersistence, PropertyInfo property)
        {
            var options = optionsPersistence.GetWpfOptions();
            // The property must be a writable bool, because false is assigned by reflection.
            property.SetValue(options, false, null);
            optionsPersistence.Save(options);
        }
    }
}
