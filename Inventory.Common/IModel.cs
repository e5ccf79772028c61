/*
 * Requires each model to expose a settable long Id.
 */
namespace Inventory.Common
{
    public interface IModel
    {
        long Id { get; set; }
    }
}
