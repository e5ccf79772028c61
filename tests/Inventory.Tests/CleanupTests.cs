/*
 * Runs the built Cleanup program under Mono as a separate process and checks which version folders
 * it leaves under an install root. Each test gives the process its own temporary HOME, so the
 * per-user registry store Mono keeps under that folder is the only place the program can find the
 * root. MakeRoot builds the same three version folders for both tests; only the first test writes
 * the registry value that names them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Inventory.Tests
{
	public class CleanupTests
	{
		private static string CleanupExe([System.Runtime.CompilerServices.CallerFilePath] string here = "")
		{
			// The caller file path is this source file, so two levels up from its folder is the
			// repository root.
			var repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));
			var config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
			return Path.Combine(repo, "Cleanup", "bin", config, "net48", "Cleanup.exe");
		}

		private static void RunCleanup(string home)
		{
			var start = new ProcessStartInfo("mono", "\"" + CleanupExe() + "\"") { UseShellExecute = false };
			// Pointing HOME at the test folder keeps the run away from the real user's registry
			// store.
			start.Environment["HOME"] = home;
			using (var process = Process.Start(start))
			{
				// The run gets at most sixty seconds, and it must exit with 0 even when it has
				// nothing to delete.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}
		}

		private static string MakeRoot(string home)
		{
			var root = Path.Combine(home, "install");
			Directory.CreateDirectory(Path.Combine(root, "1.2"));
			File.WriteAllText(Path.Combine(root, "1.2", "old.dll"), "x");
			Directory.CreateDirectory(Path.Combine(root, "1.10"));
			Directory.CreateDirectory(Path.Combine(root, "2.0"));
			return root;
		}

		[Fact]
		public void DeletesOldVersionFoldersUnderTheRegisteredRoot()
		{
			var home = Directory.CreateTempSubdirectory("cleanup").FullName;
			var root = MakeRoot(home);
			var key = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "talvilin software", "talvilin inventory manager");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"\" type=\"string\">" + root + "</value></values>");

			RunCleanup(home);

			Assert.False(Directory.Exists(Path.Combine(root, "1.2")));
			Assert.False(Directory.Exists(Path.Combine(root, "1.10")));
			Assert.True(Directory.Exists(Path.Combine(root, "2.0")));
		}

		[Fact]
		public void DeletesNothingWithoutARegistryValue()
		{
			var home = Directory.CreateTempSubdirectory("cleanup").FullName;
			var root = MakeRoot(home);

			RunCleanup(home);

			Assert.True(Directory.Exists(Path.Combine(root, "1.2")));
			Assert.True(Directory.Exists(Path.Combine(root, "1.10")));
		}
	}
}
