namespace Inventory.Program
{
    /// <summary>
    /// This interface represents a UI based program notifier.
    /// </summary>
    public interface INotifier
    {
        /// <summary>
        /// Alert the user of a message.
        /// </summary>
        /// <param name="message">The message to alert the user with.</param>
        void Notify(string message);
    }
}
