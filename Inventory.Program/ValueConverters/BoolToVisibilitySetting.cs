namespace Inventory.Program.ValueConverters
{
    /// <summary>
    /// This enum specifies how a bool to visibilty converter should behave.
    /// </summary>
    public enum BoolToVisibilitySetting
    {
        /// <summary>
        /// True corresponds to visible, false corresponds to hidden/collapsed.
        /// </summary>
        MapTrueToVisible = 0,
        /// <summary>
        /// False corresponds to visible, true corresponds to hidden/collapsed.
        /// </summary>
        MapTrueToCollapsed = 1
    }
}
