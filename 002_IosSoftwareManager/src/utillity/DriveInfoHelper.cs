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

        /// <summary>Free bytes available to the user on the disk holding path.</summary>
        public static long GetDiskFreeSpace(string path)
        {
            ulong free, total, totalFree;
            if (!GetDiskFreeSpaceEx(path, out free, out total, out totalFree))
            {
                throw new Win32Exception();
            }
            return (long)free;
        }

        /// <summary>Free space of the disk holding path, in percent of its size (0..100).</summary>
        public static int getDiskFreeSpacePercentage(string path)
        {
            ulong free, total, totalFree;
            if (!GetDiskFreeSpaceEx(path, out free, out total, out totalFree))
            {
                throw new Win32Exception();
            }
            return total == 0 ? 0 : (int)(free * 100 / total);
        }
    }
}
