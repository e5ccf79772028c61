namespace Inventory.UI {
    /// <summary>
    /// Defines a page that can report IValidatablePage.IsPageValid without
    /// needing to know what page it is defining.
    /// </summary>
    public interface IValidatablePage {
        /// <summary>
        /// Defines if a page is valid, completed, filled out etc.
        /// </summary>
        bool IsPageValid { get; }
    }
}
