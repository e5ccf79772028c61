using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.Extensions
{
    /// <summary>
    /// Data-annotation validation for any model object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Every failed rule of the object, its properties' attributes included.
        /// </summary>
        public static ICollection<ValidationResult> ValidationResults( this object instance )
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject( instance, new ValidationContext( instance, null, null ), results, true );
            return results;
        }

        /// <summary>
        /// The failed rules of one property; a name that is no property of the object has none.
        /// </summary>
        public static ICollection<ValidationResult> ValidationResultsFor( this object instance, string propertyName )
        {
            var results = new List<ValidationResult>();
            var property = string.IsNullOrEmpty( propertyName ) ? null : instance.GetType().GetProperty( propertyName );
            if ( property == null || property.GetIndexParameters().Length != 0 )
            {
                return results;
            }

            var context = new ValidationContext( instance, null, null ) { MemberName = propertyName };
            Validator.TryValidateProperty( property.GetValue( instance, null ), context, results );
            return results;
        }

        public static bool IsValid( this object instance )
        {
            return instance.ValidationResults().Count == 0;
        }

        /// <summary>
        /// Throws a ValidationException for the first failed rule.
        /// </summary>
        public static void Validate( this object instance )
        {
            Validator.ValidateObject( instance, new ValidationContext( instance, null, null ), true );
        }
    }
}
