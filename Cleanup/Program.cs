/*
 * Removes version-named folders under a root directory stored in the registry, but only when this
 * process newly creates a named local mutex. DeleteOldDirectories joins the root with each version
 * name and deletes each folder that exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Cleanup
{
	class Program
	{
		static void Main(string[] args)
		{
			using( new Mutex(true, @"Local\TalvilinInventoryManager", out bool createdNew))
			{
				if (createdNew)
				{
					DeleteOldDirectories();
				}
			}
		}

		private static void DeleteOldDirectories()
		{
			// A missing key yields null and a missing value yields an empty string; either one
			// skips every deletion.
			var root = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Talvilin Software\Talvilin Inventory Manager", "", string.Empty)?.ToString();
			var oldFolders = new Dictionary<string, string>
			{
				["0.93"] = root,
				["0.94"] = root,
				["0.95"] = root,
				["0.96"] = root,
				["0.97"] = root,
				["0.98"] = root,
				["0.99"] = root,
				["0.100"] = root,
				["0.101"] = root,
				["1.0"] = root,
				["1.1"] = root,
				["1.2"] = root,
				["1.3"] = root,
				["1.4"] = root,
				["1.5"] = root,
				["1.6"] = root,
				["1.7"] = root,
				["1.8"] = root,
				["1.9"] = root,
				["1.10"] = root
			};
			foreach (var kvp in oldFolders)
			{
				var version = kvp.Key;
				var parent = kvp.Value;
				if (!string.IsNullOrEmpty(parent))
				{
					// For version "1.2" and a root of "R", this gives "R\1.2".
					var directory = Path.Combine(parent, version);
					if (Directory.Exists(directory))
					{
						// Passing true also removes everything inside the folder.
						Directory.Delete(directory, true);
					}
				}
			}
		}
	}
}
