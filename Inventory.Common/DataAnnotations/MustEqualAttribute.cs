using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.DataAnnotations
{
    /// <summary>
    /// Validation attribute for checking if two properties are equal.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false )]
// ReSharper disable MemberCanBeInternal
    public sealed class MustEqualAttribute : ValidationAttribute
// ReSharper restore MemberCanBeInternal
    {
        private readonly string _propertyName;

        /// <summary>
        /// Constructor for specifying default error message method.
        /// </summary>
        public MustEqualAttribute( string propertyName )
        {
            _propertyName = propertyName;
        }

        ///<summary>
        /// Constructor for supplying a parameterless delegate that provides the error message.
        ///</summary>
        ///<param name="propertyName">The name of the property to compare to the target property.</param>
        ///<param name="errorMessageAccessor">The delegate that provides the error message.</param>
        public MustEqualAttribute( string propertyName, Func<string> errorMessageAccessor )
            : base( errorMessageAccessor )
        {
            _propertyName = propertyName;
        }

        ///<summary>
        /// Constructor for supplying the error message.
        ///</summary>
        ///<param name="propertyName">The name of the property to compare to the target property.</param>
        ///<param name="errorMessage">The error message.</param>
        public MustEqualAttribute( string propertyName, string errorMessage )
            : base( errorMessage )
        {
            _propertyName = propertyName;
        }

        /// <summary>
        /// The name of the property to compare to the target property.
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <inheritdoc />
        protected override ValidationResult IsValid( Object value, ValidationContext validationContext )
        {
            var instance = validationContext.ObjectInstance;
            // The other property is found by name on the runtime type of the validated object, and
            // must be public.
            var propertyInfo = validationContext.ObjectType.GetProperty( _propertyName );
            // A misspelled name fails validation instead of throwing.
            if ( propertyInfo == null )
            {
                // Programming Error
                return new ValidationResult( "property does not exist" );
            }

            // Static Equals: two nulls are equal, and boxed values must match in type and value,
            // so int 1 and long 1 differ.
            if ( Equals( propertyInfo.GetValue( instance, null ), value ) )
            {
                return ValidationResult.Success;
            }
            return new ValidationResult( ErrorMessage );
        }
    }
}
