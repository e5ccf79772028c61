/*
 * Prepares per-user storage at startup. It checks for the database file, creates the company and
 * program folders, and can move a legacy data folder into the current location, reporting the move
 * in a message box.
 */
using System;
using System.IO;
using System.Windows;
using Inventory.Program.Resources;

namespace Inventory.Program.Utility
{
    public static class StartupHelper
    {
        public static bool UserDataExists
        { get { return File.Exists(Path.Combine(DirectoryHelper.UserProgramDataDirectory, "db.db")); } }

        public static void UserDataSetup()
        {
            Directory.CreateDirectory(DirectoryHelper.UserCompanyDataDirectory);
            Directory.CreateDirectory(DirectoryHelper.UserProgramDataDirectory);
        }

        public static void CopyOldData()
        {
            // If db.db already exists in the current folder, migration is skipped and the existing
            // database is left as is.
            if (UserDataExists)
                return;

            foreach(var directory in DirectoryHelper.OldUserProgramDataDirectories)
            {
                if(Directory.Exists(directory))
                {
                    // Directory.Move needs the destination's parent to exist, so the company
                    // folder is created first; the program folder itself is the move target.
                    Directory.CreateDirectory(DirectoryHelper.UserCompanyDataDirectory);
                    Directory.Move(directory, DirectoryHelper.UserProgramDataDirectory);

                    // The resource text may hold literal backslash-n sequences, which are turned
                    // into real line breaks; the legacy folder path is the format argument.
                    MessageBox.Show(
                        string.Format(
                            InterfaceResources.StartupSuccessfulCopyFormat.Replace("\\n", Environment.NewLine),
                            directory
                            ),
                        InterfaceResources.ProgramName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                        );
                    // Stops after the first legacy folder found, so at most one is moved.
                    return;
                }
            }
        }
    }
}
