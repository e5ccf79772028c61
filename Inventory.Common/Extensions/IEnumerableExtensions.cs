using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Inventory.Common.Extensions
{
    /// <summary>
    /// Extension methods that apply to
    /// <seealso cref="IEnumerable" /> instances.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Extension method for <seealso cref="IEnumerable"/> that
        /// calls the <seealso cref="ObjectExtensions.IsValid"/> extension
        /// for each object in the collection and returns whether
        /// all of them are valid.
        /// </summary>
        public static bool ItemsAreValid( this IEnumerable enumerable )
        {
            var valid = true;
            foreach ( var item in enumerable )
            {
                // After the first invalid item, && stops calling IsValid, but the loop still walks
                // the whole sequence. An empty sequence counts as valid.
                valid = valid && item.IsValid();
            }
            return valid;
        }
    }
}
