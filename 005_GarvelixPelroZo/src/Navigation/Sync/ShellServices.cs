using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Garvelix.PelroZo.Navigation.Sync
{
    /// <summary>
    /// The Windows shell's icons for files, folders and drives. Where there is no Windows shell
    /// (Mono on Linux), the call throws, as a failed shell call does.
    /// </summary>
    internal static class ShellServices
    {
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Gets the icon the shell shows for a path (a file, folder or drive root), small or
        /// large, and for a folder open or closed. The caller disposes it.
        /// </summary>
        public static Icon GetAssociatedIcon(string path, bool smallIcon, bool openIcon)
        {
            SHFILEINFO info = new SHFILEINFO();
            uint flags = SHGFI_ICON | (smallIcon ? SHGFI_SMALLICON : SHGFI_LARGEICON) | (openIcon ? SHGFI_OPENICON : 0);
            if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                throw new ArgumentException("The shell has no icon for " + path, "path");

            // The shell's icon handle is freed here, so the caller gets a copy of its own.
            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }
    }
}
