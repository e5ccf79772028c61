/*
 * Loads format plugins through MEF from a directory and maps extensions or file names to the
 * plugin type that handles them. The constructor composes this instance so the imported lazy
 * format list is filled. Lookups then scan that list in order against each plugin's
 * semicolon-separated extension metadata. The instance methods build a new object of the matched
 * type rather than returning the imported one. The cached extension list and the file dialog
 * filter come from the same metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Text;
using Inventory.Common.Resources;

namespace Inventory.Common
{
	public sealed class ExtensionFormats<TFormatType> : IDisposable where TFormatType :class
	{
		[ImportMany()]
		private IEnumerable<Lazy<TFormatType, IFormatMetadata>> _formats;
		private System.ComponentModel.Composition.Hosting.CompositionContainer _container;

		private List<string> _extensions;

		#region Constructor

		public ExtensionFormats(string pluginsDirectory)
		{
			if (String.IsNullOrEmpty(pluginsDirectory))
			{
				throw new ArgumentNullException("pluginsDirectory", "Plugins directory cannot be null or empty");
			}

			var catalog = new System.ComponentModel.Composition.Hosting.AggregateCatalog();
			catalog.Catalogs.Add(new System.ComponentModel.Composition.Hosting.DirectoryCatalog(pluginsDirectory));

			_container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog);
			// ComposeParts fills the ImportMany field _formats; without this call it stays null
			// and every lookup or Extensions read would throw.
			_container.ComposeParts(this);
		}

		#endregion

		#region Methods (Public)

		public Type GetTypeForExtension(string extension)
		{
			// Null or Empty = Not Supported
			if (string.IsNullOrWhiteSpace(extension)) { return null; }

			// Remove starting period
			string testExtension;
			// Only one leading period is removed, so ".TXT" becomes "TXT" and matches metadata
			// "txt;text" ignoring case, while "..txt" stays ".txt" and matches nothing.
			if (extension.StartsWith(".", StringComparison.Ordinal))
			{
				testExtension = extension.Remove(0,1);
			}
			else
			{
				testExtension = extension;
			}

			// Enumerate through available formats to see if there is a match
			foreach (var format in _formats)
			{
				// Each extension in the semicolon list is compared whole, ignoring case, and the
				// first format that matches wins.
				if( Array.Exists(format.Metadata.Extensions.Split(';'), e => string.Equals(e, testExtension, StringComparison.OrdinalIgnoreCase)))
				{
					// Reading Value creates the lazy plugin instance only to learn its runtime
					// type.
					return format.Value.GetType();
				}
			}

			// Not found
			return null;
		}

		public Type GetTypeForFileName(string fileName)
		{
			// Null or Empty = Not Supported
			if (String.IsNullOrWhiteSpace(fileName)) { return null; }

			// FileInfo.Extension keeps the period, so "report.csv" yields ".csv"; a name without
			// an extension yields an empty string, which the lookup treats as unsupported.
			var fileInfo = new FileInfo(fileName);
			return GetTypeForExtension(fileInfo.Extension);
		}

		public TFormatType GetInstanceForExtension(string extension)
		{
			var type = this.GetTypeForExtension(extension);
			if (type == null)
			{
				return null;
			}
			// Activator.CreateInstance needs a public parameterless constructor on the plugin
			// type, and each call returns a new object.
			return Activator.CreateInstance(type) as TFormatType;
		}
		
		public TFormatType GetInstanceForFileName(string fileName)
		{
			var type = this.GetTypeForFileName(fileName);
			if (type == null)
			{
				return null;
			}
			return Activator.CreateInstance(type) as TFormatType;
		}

		public ICollection<string> Extensions 
		{
			get 
			{
				// Built on the first read and cached afterwards; entries keep their metadata
				// spelling, and duplicates across plugins are not removed.
				if (_extensions == null)
				{
					_extensions = new List<string>();
					foreach (var format in _formats)
					{
						var extensions = format.Metadata.Extensions;
						_extensions.AddRange(extensions.Split(';'));
					}
				}

				return _extensions;
			}
		}

		public string FileDialogFilter
		{
			get 
			{
				var result = new StringBuilder();

				// One formatted segment is appended per extension, in plugin order, followed by
				// the shared trailing resource entry.
				foreach (var extension in this.Extensions)
				{
					var extensionFilter = String.Format(CultureInfo.InvariantCulture,
					                                    CommonResources.FormatsBase_FileTypeFormat, extension);
					result.Append(extensionFilter);
				}

				result.Append(CommonResources.FormatsBase_FileTypeAll);

				return result.ToString();
			}
		}

		#endregion

		#region Dispose
		public void Dispose()
		{
			// Setting the container to null makes a second Dispose call do nothing.
			if (_container != null) { _container.Dispose(); _container = null;}
		}
		#endregion
	}
}
