// Stand-in for the SimpleDiskUtils device plugin: the free space of the drive that holds
// Application.persistentDataPath, read for real through System.IO.DriveInfo.
using System;
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        private const long BytesPerMegabyte = 1024 * 1024;

        /// <summary>Free megabytes the app can use on the drive of Application.persistentDataPath.</summary>
        public static int CheckAvailableSpace()
        {
            DriveInfo drive = DriveOf(Path.GetFullPath(Application.persistentDataPath));
            if (drive == null)
            {
                Debug.LogWarning("[DiskUtils] No drive holds " + Application.persistentDataPath);
                return 0;
            }
            return (int)Math.Min(drive.AvailableFreeSpace / BytesPerMegabyte, int.MaxValue);
        }

        /// <summary>The ready drive whose root is the longest start of the path (the folder need not exist yet).</summary>
        private static DriveInfo DriveOf(string path)
        {
            StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName;
                if (!drive.IsReady || !IsUnder(path, root, comparison))
                    continue;
                if (best == null || root.Length > best.RootDirectory.FullName.Length)
                    best = drive;
            }
            return best;
        }

        private static bool IsUnder(string path, string root, StringComparison comparison)
        {
            if (!path.StartsWith(root, comparison))
                return false;
            // "/data" holds "/data/x" but not "/database".
            return path.Length == root.Length || root.EndsWith(Path.DirectorySeparatorChar.ToString()) || path[root.Length] == Path.DirectorySeparatorChar;
        }
    }
}
