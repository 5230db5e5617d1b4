/*
 * Builds paths to the settings file, library, archiver and working folders, all relative to the
 * entry assembly's directory, and deletes those folders on request. Paths are recomputed on every
 * call instead of being cached.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Transmitter {
    static class Global {
        public const string Kernel32 = "kernel32.dll";

        public const string AppName = "MegaNova";

        /// <summary>
        /// Each folder constant starts with a backslash because it is appended directly to the
        /// directory, so "C:\app" gives "C:\app\!temp\!download".
        /// </summary>
        public const string DownloadFolder = @"\!temp\!download";
        public const string UpdateFolder = @"\!temp\!update";
        public const string BackupFolder = @"\!temp\!backup";
        /// <summary>
        /// The download, update and backup folders all sit inside this one, so RemoveTemp removes
        /// them as well.
        /// </summary>
        public const string TempFolder = @"\!temp";
        public const string ReportFolder = @"\report";

        public const string SettingsName = "transmitter.conf";
        public const string LibName = "Lib.dll";
        public const string ArchiverName = "7z.exe";

        public static string SettingsPath {
            get {
                return string.Join(@"\", GetExecuteDirectory(), SettingsName);
            }
        }

        public static string LibPath {
            get {
                return GetExecuteDirectory() + @"\" + LibName;
            }
        }

        public static string ArchiverPath {
            get {
                // The archiver is expected in a tools subfolder of the executable's directory.
                return string.Format(@"{0}\tools\{1}", GetExecuteDirectory(), ArchiverName);
            }
        }


        public static string GetDownloadDirectory() {
            return GetExecuteDirectory() + DownloadFolder;
        }

        public static string GetBackupDirectory() {
            return GetExecuteDirectory() + BackupFolder;
        }

        public static string GetUpdateDirectory() {
            return GetExecuteDirectory() + UpdateFolder;
        }

        public static string GetTemporaryDirectory() {
            return GetExecuteDirectory() + TempFolder;
        }

        public static string GetReportDirectory() {
            return GetExecuteDirectory() + ReportFolder;
        }

        /// <summary>
        /// Location is the main executable's file path, so every path here follows wherever the
        /// program is run from.
        /// </summary>
        public static string GetExecuteDirectory() {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }
        /// <summary>
        /// Removes temporary folder
        /// </summary>
        public static bool RemoveTemp() {
            // Deletes recursively. A missing folder counts as success and returns true; any
            // failure, such as a locked file, is logged through Debug.Log and returns false.
            try {
                string directory = GetTemporaryDirectory();
                if (Directory.Exists(directory)) {
                    Directory.Delete(directory, true);
                }
                return true;
            }
            catch (Exception e) {
                Debug.Log(string.Format("error RemoveTemp message:{0}", e.Message));
                return false;
            }
        }
        /// <summary>
        /// Removes download folder
        /// </summary>
        public static bool RemoveDownload() {
            // Same contract as RemoveTemp: true when the folder is gone or was never there, false
            // after a logged failure.
            try {
                string directory = GetDownloadDirectory();
                if (Directory.Exists(directory)) {
                    Directory.Delete(directory, true);
                }
                return true;
            }
            catch (Exception e) {
                Debug.Log(string.Format("error RemoveDownload message: {0}", e.Message));
                return false;
            }
        }
        /// <summary>
        /// Removes update folder
        /// </summary>
        public static bool RemoveUpdate() {
            // Same contract as RemoveTemp, applied to the update folder.
            try {
                string directory = GetUpdateDirectory();
                if (Directory.Exists(directory)) {
                    Directory.Delete(directory, true);
                }
                return true;
            }
            catch (Exception e) {
                Debug.Log(string.Format("error RemoveUpdate message: {0}", e.Message));
                return false;
            }
        }
        /// <summary>
        /// Removes backup folder
        /// </summary>
        public static bool RemoveBackup() {
            // Same contract as RemoveTemp, applied to the backup folder.
            try {
                string directory = GetBackupDirectory();
                if (Directory.Exists(directory)) {
                    Directory.Delete(directory, true);
                }
                return true;
            }
            catch (Exception e) {
                Debug.Log(string.Format("error RemoveBackup message: {0}", e.Message));
                return false;
            }
        }
    }
}
