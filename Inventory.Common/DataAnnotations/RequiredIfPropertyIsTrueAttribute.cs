using System;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Common.DataAnnotations
{
    /// <summary>
    /// Validation attribute for checking if a property with a boolean
    /// value is true and another property is not null.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false )]
// ReSharper disable MemberCanBeInternal
    public sealed class RequiredIfPropertyIsTrueAttribute : ValidationAttribute
// ReSharper restore MemberCanBeInternal
    {
        private readonly string _propertyName;

        /// <summary>
        /// Constructor for specifying default error message method.
        /// </summary>
        public RequiredIfPropertyIsTrueAttribute( string propertyName )
        {
            _propertyName = propertyName;
        }

        ///<summary>
        /// Constructor for supplying a parameterless delegate that provides the error message.
        ///</summary>
        ///<param name="propertyName">The name of the boolean property to require the target property.</param>
        ///<param name="errorMessageAccessor">The delegate that provides the error message.</param>
        public RequiredIfPropertyIsTrueAttribute( string propertyName, Func<string> errorMessageAccessor )
            : base( errorMessageAccessor )
        {
            _propertyName = propertyName;
        }

        ///<summary>
        /// Constructor for supplying the error message.
        ///</summary>
        ///<param name="propertyName">The name of the boolean property to require the target property.</param>
        ///<param name="errorMessage">The error message.</param>
        public RequiredIfPropertyIsTrueAttribute( string propertyName, string errorMessage )
            : base( errorMessage )
        {
            _propertyName = propertyName;
        }

        /// <summary>
        /// The name of the boolean property that requires the target property.
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <inheritdoc />
        protected override ValidationResult IsValid( Object value, ValidationContext validationContext )
        {
            var instance = validationContext.ObjectInstance;
            // The flag property is found by name on the runtime type of the validated object, and
            // must be public.
            var propertyInfo = validationContext.ObjectType.GetProperty( _propertyName );
            if ( propertyInfo == null )
            {
                // Programming Error
                return new ValidationResult( "property does not exist" );
            }

            // Only a bool or bool? flag is accepted. Any other type fails validation, and the
            // message names that type.
            if ( propertyInfo.PropertyType != typeof( Boolean ) &&
                 propertyInfo.PropertyType != typeof( Boolean? ) )
            {
                // Programming Error
                return new ValidationResult( "type check failed " + propertyInfo.PropertyType );
            }

            // A null flag counts as false. Only a null target fails, so an empty string passes.
            if ( ( propertyInfo.GetValue( instance, null ) as Boolean? ).GetValueOrDefault() && value == null )
            {
                return new ValidationResult( ErrorMessage );
            }
            return ValidationResult.Success;
        }
    }
}
