using System.IO;

namespace IosSoftwareManager.utillity
{
    /// <summary>
    /// Free space of the drive that holds a path.
    /// </summary>
    public class DriveInfoHelper
    {
        /// <summary>Free bytes available to the user on the drive holding path.</summary>
        public static long GetDiskFreeSpace(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }

        /// <summary>Free space of the drive holding path, in percent of its size (0..100).</summary>
        public static int getDiskFreeSpacePercentage(string path)
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            return drive.TotalSize == 0 ? 0 : (int)(drive.AvailableFreeSpace * 100 / drive.TotalSize);
        }
    }
}
