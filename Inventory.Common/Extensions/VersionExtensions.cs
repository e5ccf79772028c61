using System;

namespace Inventory.Common.Extensions
{
    /// <summary>
    /// Extension methods that apply to <seealso cref="Version" />
    /// </summary>
    public static class VersionExtensions
    {
        /// <summary>
        /// Indicates whether this version is newer than the specified version.
        /// </summary>
        public static bool IsNewerThan( this Version versionLeft, Version versionRight )
        {
            // Equal versions give false. Version.CompareTo ranks any version above null, so a null
            // right side gives true.
            return versionLeft.CompareTo( versionRight ) > 0;
        }
    }
}
