/*
 * Implements IDataErrorInfo from validation results: the column indexer gives the first error
 * message for that column or an empty string, and Error joins every message with newlines.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Inventory.Common.Extensions;

namespace Inventory.Common
{
	public abstract class BaseDataErrorInfo : IDataErrorInfo
	{
		public string this[string columnName]
		{
			get
			{
				var validationResults = this.ValidationResultsFor(columnName);
				return (validationResults.Count == 0 ) ? string.Empty : validationResults.First().ErrorMessage;
			}
		}

		public string Error
		{
			get { return string.Join("\n", this.ValidationResults().Select(r => r.ErrorMessage)); }
		}
	}
}
