using System;
using System.Collections.Generic;

namespace Inventory.Common.Extensions
{
    /// <summary>
    /// Extension methods that apply to
    /// <seealso cref="IList{T}"/> instances.
    /// </summary>
    public static class IListExtensions
    {
        /// <summary>
        /// Moves the specified <paramref name="element"/> one place back in the list.
        /// </summary>
        /// <param name="list">The list that contains the element.</param>
        /// <param name="element">The element to move.</param>
        public static void MoveBack<T>( this IList<T> list, T element )
        {
            if ( list == null ) throw new ArgumentNullException( "list" );

            // Only the first occurrence found by IndexOf is moved.
            var index = list.IndexOf( element );

            if ( index == -1 )
            {
                throw new ArgumentException( "element not found in list", "element" );
            }

            // Back means toward index 0, so the first element stays where it is.
            if ( index == 0 ) return;

            list.RemoveAt( index );
            list.Insert( index - 1, element );
        }

        /// <summary>
        /// Moves the specified <paramref name="element"/> one place forward in the list.
        /// </summary>
        /// <param name="list">The list that contains the element.</param>
        /// <param name="element">The element to move.</param>
        public static void MoveForward<T>( this IList<T> list, T element )
        {
            if ( list == null ) throw new ArgumentNullException( "list" );

            var index = list.IndexOf( element );

            if ( index == -1 )
            {
                throw new ArgumentException( "element not found in list", "element" );
            }

            // The last element stays where it is. For example, MoveForward(a) on [a,b,c] gives
            // [b,a,c].
            if ( index == list.Count - 1 ) return;

            list.RemoveAt( index );
            list.Insert( index + 1, element );
        }
    }
}
