/*
 * Holds one customer statement: the customer, its transaction summaries, their sort direction and
 * the company name. It derives the balance before those transactions. Copy builds a new statement
 * over a new list of the same summaries.
 */
using Inventory.Common.CustomerInformation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Inventory.Common.TransactionInformation.Statement
{
	public sealed class StatementInfo
	{
		public StatementInfo()
		{
			TransactionSummaries = new List<TransactionSummary>();
			SortDirection = ListSortDirection.Ascending;
		}

		public Customer Customer { get; set; }
		public ICollection<TransactionSummary> TransactionSummaries { get; set; }
		public ListSortDirection SortDirection { get; set; }

		public string CompanyName { get; set; }

		/// <summary>
		/// Customer.Owes minus each summary's Owed less Paid; e.g. Owes 55 with summaries (Owed 55,
		/// Paid 0) and (Owed 0, Paid 5.61) gives 55 - 49.39 = 5.61.
		/// </summary>
		public decimal PreviousBalance
		{
			get
			{
				return Customer.Owes - TransactionSummaries.Sum(t => t.Owed - t.Paid);
			}
		}
		
		/// <summary>
		/// The summaries go into a new list, so reordering or replacing the copy's list leaves the
		/// source's list as it was.
		/// </summary>
		private static StatementInfo Copy(StatementInfo source)
		{
			return new StatementInfo
			{
				Customer = source.Customer,
				TransactionSummaries = new List<TransactionSummary>(source.TransactionSummaries),
				SortDirection = source.SortDirection,
				CompanyName = source.CompanyName
			};
		}

		public StatementInfo Copy()
		{
			return Copy(this);
		}
	}
}
