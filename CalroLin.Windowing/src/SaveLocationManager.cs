/*
 * Keeps the program's own WirelessUSG folder as a fixed path and points it at a folder the user
 * chooses, through a directory junction. SetSaveFolder checks the choice and clears or backs up
 * the old default folder in ConfigureRedirect. It then creates the junction through cmd's mklink
 * and writes the chosen path to a settings file under the roaming application data folder.
 * CurrentFolder reads that file back, recreates the folder and quietly rebuilds a missing
 * junction. If anything fails, it falls back to the default folder. GetSaveFolderPath builds
 * one-level subfolders under whichever folder CurrentFolder returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace CalroLin.Windowing {
    /// <summary>
    /// Raised when the default folder holds files and the caller did not allow a backup. Callers
    /// can then ask the user and retry with a backup.
    /// </summary>
    public sealed class ExistingSaveDataException : IOException {
        public ExistingSaveDataException(string message)
            : base(message) {
        }
    }

    public static class SaveLocationManager {
        /// <summary>
        /// Guards reading and writing the settings file. SetSaveFolder does not hold this lock
        /// while it sets up the junction.
        /// </summary>
        private static readonly object SyncRoot = new object();

        public static string SettingsFilePath {
            get {
                string root = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "CalroLin"
                );
                return Path.Combine(root, "save-location.txt");
            }
        }

        public static string DefaultFolder {
            get {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WirelessUSG");
            }
        }

        public static string CurrentFolder {
            get {
                lock (SyncRoot) {
                    // Errors here are swallowed on purpose. An unreadable settings file, a
                    // relative path, or a failure to create the folder all end in the default
                    // folder.
                    try {
                        string settingsPath = SettingsFilePath;
                        if (File.Exists(settingsPath)) {
                            string configured = File.ReadAllText(settingsPath, Encoding.UTF8).Trim();
                            if (!string.IsNullOrWhiteSpace(configured) &&
                                Path.IsPathRooted(configured)) {
                                Directory.CreateDirectory(configured);
                                // Rebuilds the junction if the default folder has lost it, for
                                // example after it was deleted. This runs before the path is
                                // returned, and its own failures are ignored.
                                TryRestoreRedirect(configured);
                                return Path.GetFullPath(configured);
                            }
                        }
                    } catch {
                    }

                    // Also the result when no settings file exists yet, and the folder is created
                    // so callers can write into it at once.
                    string fallback = DefaultFolder;
                    Directory.CreateDirectory(fallback);
                    return fallback;
                }
            }
        }

        public static void SetSaveFolder(string folder) {
            SetSaveFolder(folder, false);
        }

        public static void SetSaveFolder(string folder, bool preserveExistingFolderAsBackup) {
            if (string.IsNullOrWhiteSpace(folder)) {
                throw new ArgumentException("Save folder cannot be empty.", nameof(folder));
            }

            // Whitespace is trimmed, and relative input resolves against the process's current
            // directory. The target is created before the redirect, so the junction has an
            // existing folder to point to.
            string fullPath = Path.GetFullPath(folder.Trim());
            Directory.CreateDirectory(fullPath);
            // Must run before the settings file is written. If it throws, as
            // ExistingSaveDataException does, the stored location stays unchanged.
            ConfigureRedirect(fullPath, preserveExistingFolderAsBackup);

            lock (SyncRoot) {
                string settingsPath = SettingsFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
                // Written as UTF-8 without a byte order mark. CurrentFolder trims the text it
                // reads back.
                File.WriteAllText(settingsPath, fullPath, new UTF8Encoding(false));
            }
        }

        public static string GetSaveFolderPath(string relativePath) {
            string baseFolder = CurrentFolder;

            if (string.IsNullOrWhiteSpace(relativePath)) {
                return baseFolder;
            }

            try {
                // Only the last path segment is kept, so the result is always one level under the
                // base folder. For example, "a\b" gives "b" and "..\x" gives "x". Input such as
                // "Exam/" has an empty last segment and falls back to the base folder.
                string fileName = Path.GetFileName(relativePath.Trim());
                foreach (char invalid in Path.GetInvalidFileNameChars()) {
                    fileName = fileName.Replace(invalid, '_');
                }
                if (string.IsNullOrWhiteSpace(fileName)) {
                    return baseFolder;
                }
                string folder = Path.Combine(baseFolder, fileName);
                Directory.CreateDirectory(folder);
                return folder;
            } catch {
                return baseFolder;
            }
        }

        private static void ConfigureRedirect(string targetFolder, bool preserveExistingFolderAsBackup) {
            string defaultFolder = Path.GetFullPath(DefaultFolder);
            string normalizedTarget = Path.GetFullPath(targetFolder);

            // The trailing separator makes this a true prefix test on folder names. With a default
            // of X:\App\WirelessUSG, the target X:\App\WirelessUSG\sub is rejected, but
            // X:\App\WirelessUSG2 passes. The default folder itself does not match the prefix and
            // is handled below.
            string defaultPrefix =
                defaultFolder.TrimEnd(Path.DirectorySeparatorChar) +
                Path.DirectorySeparatorChar;
            if (normalizedTarget.StartsWith(defaultPrefix, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("The save location cannot be inside the program's WirelessUSG folder.");
            }

            // A leading double backslash marks a network share path, and such paths are refused.
            if (normalizedTarget.StartsWith(@"\\", StringComparison.Ordinal)) {
                throw new IOException("Please choose a folder on a local drive.");
            }

            // Choosing the default folder itself means no redirect: any junction there is removed
            // and a plain folder is recreated in its place.
            if (string.Equals(
                    defaultFolder,
                    normalizedTarget,
                    StringComparison.OrdinalIgnoreCase)) {
                if (IsReparsePoint(defaultFolder)) {
                    Directory.Delete(defaultFolder, false);
                }
                Directory.CreateDirectory(defaultFolder);
                return;
            }

            // The default path has to be free before mklink can create the junction there. An old
            // link is removed, an empty folder is deleted, and a folder with files either aborts
            // or is renamed aside.
            if (Directory.Exists(defaultFolder)) {
                if (IsReparsePoint(defaultFolder)) {
                    Directory.Delete(defaultFolder, false);
                } else {
                    bool hasExistingData = Directory.EnumerateFileSystemEntries(defaultFolder).Any();
                    if (hasExistingData && !preserveExistingFolderAsBackup) {
                        throw new ExistingSaveDataException(
                            "The current default folder already contains files.");
                    }
                    if (hasExistingData) {
                        // The backup sits next to the default folder, with the local time in
                        // yyyyMMdd-HHmmss form appended after ".previous-".
                        string backupFolder = defaultFolder +
                            ".previous-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
                        Directory.Move(defaultFolder, backupFolder);
                    } else {
                        Directory.Delete(defaultFolder, false);
                    }
                }
            }

            CreateJunction(defaultFolder, normalizedTarget);
        }

        /// <summary>
        /// Recreates the junction only when the default path is neither a link nor a folder with
        /// content. An existing junction or real data there is never touched.
        /// </summary>
        private static void TryRestoreRedirect(string configuredFolder) {
            try {
                string defaultFolder = Path.GetFullPath(DefaultFolder);
                if (IsReparsePoint(defaultFolder)) {
                    return;
                }
                if (Directory.Exists(defaultFolder) &&
                    Directory.EnumerateFileSystemEntries(defaultFolder).Any()) {
                    return;
                }
                if (Directory.Exists(defaultFolder)) {
                    Directory.Delete(defaultFolder, false);
                }
                ConfigureRedirect(configuredFolder, false);
            } catch {
            }
        }

        /// <summary>
        /// A path that does not exist reports false, so callers can use this before any existence
        /// check.
        /// </summary>
        private static bool IsReparsePoint(string folder) {
            if (!Directory.Exists(folder)) {
                return false;
            }

            FileAttributes attributes = new DirectoryInfo(folder).Attributes;
            return (attributes & FileAttributes.ReparsePoint) != 0;
        }

        private static void CreateJunction(string linkFolder, string targetFolder) {
            string comSpec = Environment.GetEnvironmentVariable("ComSpec");
            if (string.IsNullOrWhiteSpace(comSpec)) {
                comSpec = "cmd.exe";
            }

            // The paths are passed as environment variables and named in the command line, so cmd
            // expands them itself. /d skips AutoRun commands, /v:off turns off delayed expansion,
            // and both output streams are captured for the error message.
            ProcessStartInfo startInfo = new ProcessStartInfo {
                FileName = comSpec,
                Arguments = "/d /v:off /c mklink /J \"%SAVE_LINK_FOLDER%\" \"%SAVE_TARGET_FOLDER%\"",
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Double quotes are stripped, so a path cannot end the quoted argument early.
            startInfo.EnvironmentVariables["SAVE_LINK_FOLDER"] = linkFolder.Replace("\"", "");
            startInfo.EnvironmentVariables["SAVE_TARGET_FOLDER"] = targetFolder.Replace("\"", "");

            using (Process process = Process.Start(startInfo)) {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                // Success needs both a zero exit code and a link folder that exists afterwards.
                // The exception message carries mklink's own output.
                if (process.ExitCode != 0 || !Directory.Exists(linkFolder)) {
                    throw new IOException(
                        "The save-location redirect could not be created." +
                        Environment.NewLine + output + error);
                }
            }
        }
    }
}
