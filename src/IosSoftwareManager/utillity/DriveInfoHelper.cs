using System.ComponentModel;
using System.Runtime.InteropServices;

namespace IosSoftwareManager.utillity
{
    /// <summary>
    /// Free space of the disk that holds a folder, local or on a share (\\server\share).
    /// </summary>
    public class DriveInfoHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>Free bytes available to the user and the disk's size; throws when path can't be read.</summary>
        static void getDiskSpace(string path, out ulong free, out ulong total)
        {
            ulong totalFree;
            if (!GetDiskFreeSpaceEx(path, out free, out total, out totalFree))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>Free bytes available to the user on the disk holding path.</summary>
        public static long GetDiskFreeSpace(string path)
        {
            ulong free, total;
            getDiskSpace(path, out free, out total);
            return (long)free;
        }

        /// <summary>Free space of the disk holding path, in percent of its size (0..100).</summary>
        public static int getDiskFreeSpacePercentage(string path)
        {
            ulong free, total;
            getDiskSpace(path, out free, out total);
            return total == 0 ? 0 : (int)(free * 100 / total);
        }
    }
}
