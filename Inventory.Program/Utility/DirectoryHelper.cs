/*
 * Computes per-user folder paths under the roaming application-data folder: a company folder named
 * by a resource, the program folder inside it, and an error-log subfolder. It also lists one
 * legacy program folder location that startup code can migrate from.
 */
using System;
using System.Collections.Generic;
using P = Inventory.Program.Resources.InterfaceResources;
using System.IO;

namespace Inventory.Program.Utility
{
    public static class DirectoryHelper
    {
        public static string UserCompanyDataDirectory
        { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), P.CompanyName); } }

        public static string UserProgramDataDirectory { get { return _userProgramDataDirectory.Value; } }

        public static IEnumerable<string> OldUserProgramDataDirectories
        {
            get
            {
                return new List<string>
                           {
                               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Talvilin Software", "Talvilin Inventory Manager"),
                           };
            }
        }

        public static string ErrorLogDirectory { get { return Path.Combine(UserProgramDataDirectory, "Error"); } }

        /// <summary>
        /// Computed on first access and cached, so later reads return the same path.
        /// </summary>
        private static Lazy<string> _userProgramDataDirectory = new Lazy<string>(() => Path.Combine(UserCompanyDataDirectory, P.ProgramName));
    }
}
