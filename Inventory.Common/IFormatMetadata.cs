/*
 * Exposes a format's extensions as one string of metadata.
 */
namespace Inventory.Common
{
    public interface IFormatMetadata
    {
        string Extensions { get; }
    }
}
