using System.Runtime.InteropServices;
using System.Text;

namespace PriroVex
{
    /// <summary>
    /// The Windows profile (ini) API as envClass calls it. Unicode, so the char[] buffer is
    /// pinned and filled in place.
    /// </summary>
    class win32API
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, char[] lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);
    }
}
