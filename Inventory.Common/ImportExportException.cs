using System;
using System.Globalization;

namespace Inventory.Common
{
	/// <summary>
	/// Reading, writing or filling an import or export document failed. When a template lacks a
	/// placeholder, FieldText is that placeholder as written in the template, e.g. "{Total}".
	/// </summary>
	public class ImportExportException : Exception
	{
		public ImportExportException(ImportExportExceptionType exceptionType, string message)
			: base(message)
		{
			this.ExceptionType = exceptionType;
		}

		public ImportExportException(ImportExportExceptionType exceptionType, Exception innerException)
			: base(innerException == null ? null : innerException.Message, innerException)
		{
			this.ExceptionType = exceptionType;
		}

		public ImportExportExceptionType ExceptionType { get; private set; }

		/// <summary>
		/// The placeholder that is missing from the template, or null.
		/// </summary>
		public string FieldText { get; private set; }

		/// <summary>
		/// True when the missing placeholder belongs to the rows that repeat for each line.
		/// </summary>
		public bool RequiredRepeatedFieldAbsent { get; private set; }

		public static ImportExportException RequiredFieldNotPresent(string fieldText)
		{
			return new ImportExportException(ImportExportExceptionType.Data,
				string.Format(CultureInfo.InvariantCulture, "The template does not contain the required field {0}.", fieldText))
			{
				FieldText = fieldText
			};
		}

		public static ImportExportException RequiredRepeatedFieldNotPresent(string fieldText)
		{
			return new ImportExportException(ImportExportExceptionType.Data,
				string.Format(CultureInfo.InvariantCulture, "The template does not contain the required repeated field {0}.", fieldText))
			{
				FieldText = fieldText,
				RequiredRepeatedFieldAbsent = true
			};
		}
	}
}
