/*
 * File and drive path helpers shared by the installer, the update manager and the analytics code.
 */
using System;
using System.IO;
using System.Linq;

namespace USB2Cloud.Utils
{
    public static class IOUtils
    {
        /// <summary>
        /// False only when the file exists and could not be deleted.
        /// </summary>
        public static bool DeleteFileIfExists(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// "E:" and "E:\" both give "E:\": the name with one trailing directory separator.
        /// </summary>
        public static string FromDriveNameToDriveRootPath(string driveName)
        {
            return driveName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Root of the drive the running program lies on.
        /// </summary>
        public static string GetDriveRootPath()
        {
            return Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static void CreateEmptyFile(string path)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, new byte[0]);
        }

        /// <summary>
        /// Drops every folder that lies inside another listed folder: "C:\A", "C:\A\B" and "C:\C"
        /// give "C:\A" and "C:\C".
        /// </summary>
        public static string[] CollectRootFoldersOnly(string[] folders)
        {
            var trimmed = folders.Select(f => f.TrimEnd(Path.DirectorySeparatorChar)).ToArray();
            return trimmed.Where(f => !trimmed.Any(other => f.StartsWith(other + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))).ToArray();
        }
    }
}
