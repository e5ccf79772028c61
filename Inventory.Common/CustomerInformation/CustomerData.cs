using System.ComponentModel.DataAnnotations;

using Inventory.Common.Resources;

namespace Inventory.Common.CustomerInformation
{
    /// <summary>
    /// A <c>CustomerData</c> object encapsulates all the information about a customer.
    /// </summary>
    public abstract class CustomerData : BaseDataErrorInfo
    {
        /// <summary>
        /// Constructor that initializes the description to be an empty string.
        /// </summary>
        protected CustomerData()
        {
            // New records never hold a null Description.
            Description = "";
        }

        /// <summary>
        /// Copies all the data of this <c>CustomerData</c> object into a new <c>CustomerData</c> object and returns it.
        /// </summary>
        public abstract CustomerData CopyData();

        /// <summary>
        /// ID that uniquely identifies this customer.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Detailed information about this customer.
        /// </summary>
        [Display(Name = "Common_Description", ResourceType = typeof(NameResources))]
        public string Description { get; set; }
    }
}
