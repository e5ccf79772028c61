using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Inventory.Common.InventoryInformation.Check;

namespace Inventory.Common.InventoryInformation.Check
{
    /// <summary>
    /// InventoryCheck is used for applying the results of an inventory check to an inventory.
    /// </summary>
    public sealed class InventoryCheck
    {
        /// <summary>
        /// Constructor that takes the inventory being checked.
        /// </summary>
        public InventoryCheck(IInventoryPersistence inventoryPersistence)
        {
            // Starts empty; the entered counts are added by the caller after construction.
            InputQuantities = new Dictionary<long, long>();
            InventoryPersistence = inventoryPersistence;
        }

        /// <summary>
        /// A map of item IDs loaded from a file and the quantities entered by the user
        /// </summary>
        public IDictionary<long, long> InputQuantities { get; private set; }

        /// <summary>
        /// The inventory being checked
        /// </summary>
        public IInventoryPersistence InventoryPersistence { get; private set; }

        /// <summary>
        /// Whether or not this is a partial inventory check
        /// </summary>
        public bool IsPartialCheck { get; set; }

        /// <summary>
        /// Generates a list of discrepancies found
        /// </summary>
        [SuppressMessage( "Microsoft.Performance", "CA1809:AvoidExcessiveLocals",
         Justification = "The relatively large number of locals is used to prevent unnecessary collection iteration." )]
        public ICollection<InventoryDiscrepancy> GenerateDiscrepancies()
        {
            var discrepancies = new List<InventoryDiscrepancy>();
            var options = new ItemSearchOptions { Include = InventoryIncludeSetting.Normal, ItemsPerPage = 20 };

            // Ensure all itemIds to check are valid
            foreach ( var itemId in InputQuantities.Keys )
            {
                // Every entered ID is checked before any discrepancy is built, so one unknown ID
                // throws and no partial list is returned.
                if ( InventoryPersistence.GetItem( itemId ) == null )
                {
                    throw new ItemNotFoundException( itemId );
                }
            }

            // For each item not in list, add with 0 quantity
            // For each item in list, add if quantities are different
            foreach ( var page in InventoryPersistence.GetEnumerableForPages( options ) )
            {
                // Pages hold 20 items each, but every page is visited, so the whole inventory is
                // compared.
                foreach ( var item in page )
                {
                    // Add new items with 0 inventory
                    if ( !IsPartialCheck && !InputQuantities.ContainsKey( item.Id ) && item.InventoryQuantity != 0 )
                    {
                        // In a full check, an item the user did not count is treated as counted at
                        // zero. Items already at zero give no entry. In a partial check, uncounted
                        // items are skipped.
                        discrepancies.Add( new InventoryDiscrepancy( item, 0 ) );
                    }
                    // Add changed items with their new quantity
                    else if ( InputQuantities.ContainsKey( item.Id ) && InputQuantities[ item.Id ] != item.InventoryQuantity )
                    {
                        // Only counted items whose entered quantity differs from the stored one
                        // are reported, carrying the entered value.
                        discrepancies.Add( new InventoryDiscrepancy( item, InputQuantities[ item.Id ] ) );
                    }
                }
            }

            // Empty when nothing differs.
            return discrepancies;
        }
    }
}
