using System;
using System.Runtime.InteropServices;

namespace ValriLia
{
    /// <summary>
    /// The Win32 SHFILEOPSTRUCT that shell32's SHFileOperation takes (MoldViewModel,
    /// AddFromFavmenu): wFunc is the operation (3, FO_DELETE), pFrom the paths, each ending in a
    /// null and the list in a second one, and fFlags the FOF_ flags. The fields are in the order
    /// and with the types that Windows lays the struct out in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEOPSTRUCT
    {
        public IntPtr hwnd;
        [MarshalAs(UnmanagedType.U4)]
        public int wFunc;
        public string pFrom;
        public string pTo;
        public short fFlags;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fAnyOperationsAborted;
        public IntPtr hNameMappings;
        public string lpszProgressTitle;
    }
}
