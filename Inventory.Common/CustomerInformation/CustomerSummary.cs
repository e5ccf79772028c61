namespace Inventory.Common.CustomerInformation 
{
	/// <summary>
	/// A CustomerSummary is used to store a customer's Id, Name, and Number.
	/// </summary>
	public sealed class CustomerSummary 
	{
		/// <summary>
		/// Unique identifier of the customer.
		/// </summary>
		public long Id { get; set; }
		/// <summary>
		/// The name of the customer.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// The number of the customer.
		/// </summary>
		public string Number { get; set; }
	}
}
