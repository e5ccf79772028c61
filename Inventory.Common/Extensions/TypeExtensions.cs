using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.Extensions
{
    /// <summary>
    /// Extension methods that apply to <seealso cref="Type">System.Type</seealso>.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Gets the localized resource name for a property based on it's DisplayAttribute.
        /// </summary>
        /// <param name="inputType">The type this extension was called on.</param>
        /// <param name="propertyName">The property to retrieve the resource name for.</param>
        /// <returns></returns>
        public static string DisplayNameFor( this Type inputType, string propertyName )
        {

            // Finds only a public property whose name matches exactly.
            var property = inputType.GetProperty( propertyName );
            if ( property == null )
            {
                throw new ArgumentException( "Property not found", "propertyName" );
            }
            // Inherited attributes are included. The first DisplayAttribute wins, and GetName
            // returns the resource text when a ResourceType is set.
            foreach ( var attribute in property.GetCustomAttributes( true ) )
            {
                if ( attribute is DisplayAttribute )
                {
                    return ( attribute as DisplayAttribute ).GetName();
                }
            }

            // With no DisplayAttribute, the raw property name is the display name.
            return propertyName;
        }
    }
}
