/*
 * Resolves the application's working folders once, in the static constructor, and makes sure each
 * one exists on disk. Every path is built under the application base directory and kept in a
 * public static field. The folders are created the first time any static member of the class is
 * accessed.
 */
using System;
using System.IO;
using System.Linq;

namespace JalreNor.Model
{
    public class DirectoryProvider
    {
        public static string Application;

        public static string Data;

        public static string Sound;

        public static string Cache;

        public static string Logs;

        public static string VoipLogs;

        public static string DefaultBackups;

        static DirectoryProvider()
        {
            // This is set first because every ResolveDirectory call below combines its parts with
            // this base.
            Application = AppDomain.CurrentDomain.BaseDirectory;

            #region Data Folders
            ResolveDirectory(ref Data, "Data");

            ResolveDirectory(ref Sound, "SoundFiles");

            ResolveDirectory(ref DefaultBackups, "Backup");
            #endregion

            #region Temporary data
            ResolveDirectory(ref Cache, "Cache");

            ResolveDirectory(ref Logs, "Cache", "Logs");

            ResolveDirectory(ref VoipLogs, "Cache", "VoipLogs");
            #endregion

        }

        public static void CreatIfNotExist(string path)
        {
            // A null or empty path throws before the disk is touched. A folder that already exists
            // is left as it is.
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("path is empty");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        internal static void ResolveDirectory(ref string path, params string[] parts)
        {
            // For a base of C:\App\, the parts "Cache", "Logs" give C:\App\Cache\Logs. The trim
            // strips trailing backslashes only, so a network path keeps its leading ones.
            path = Path.Combine(new[] { Application }.Concat(parts).ToArray()).TrimEnd('\\');
            // The field is written back through ref before the folder is created, so it is set
            // even if creation throws.
            CreatIfNotExist(path);
        }
    }
}
