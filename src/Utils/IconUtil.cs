/*
 * Provides shell icons. A file's icon comes from Icon.ExtractAssociatedIcon, and a folder icon
 * comes from the shell32 SHGetFileInfo call declared here.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ElneTor.Utils
{
    public class IconUtil
    {
        [DllImport("ole32.dll")]
        public static extern int CoInitialize(IntPtr pvReserved);
        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        /// <summary>
        /// Sequential layout with fixed 260 and 80 character buffers so marshalling matches the
        /// native SHFILEINFO structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// These values are OR-ed into uFlags. SHGFI_LARGEICON is 0, so adding it leaves the flags
        /// unchanged.
        /// </summary>
        public enum SHGFI
        {
            SHGFI_ICON = 0x100,
            SHGFI_LARGEICON = 0x0,
            SHGFI_USEFILEATTRIBUTES = 0x10,
            SHGFI_ICONLOCATION = 0x1000
        }

        public static Icon GetFileIcon(string p_Path)
        {
            return System.Drawing.Icon.ExtractAssociatedIcon(p_Path);
        }

        public static Icon GetDirectoryIcon()
        {
            SHFILEINFO _SHFILEINFO = new SHFILEINFO();
            // Queries the shell with an empty path and the icon flags. A zero return is treated as
            // failure and yields null.
            IntPtr _IconIntPtr = SHGetFileInfo("", 0, ref _SHFILEINFO, (uint)Marshal.SizeOf(_SHFILEINFO), (uint)SHGFI.SHGFI_ICON | (uint)SHGFI.SHGFI_LARGEICON);
            if (_IconIntPtr.Equals(IntPtr.Zero)) return null;
            // The native handle is wrapped and cloned into a managed Icon before DestroyIcon
            // releases it, so the returned icon stays usable.
            Icon _Icon = (Icon)System.Drawing.Icon.FromHandle(_SHFILEINFO.hIcon).Clone();
            FtpHelper.Win32.DestroyIcon(_SHFILEINFO.hIcon);
            return _Icon;
        }
    }
}
