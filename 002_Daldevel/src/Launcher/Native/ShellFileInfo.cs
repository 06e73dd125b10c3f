/*
 * Gets shell icons for a folder or a file extension as GDI+ icons, and converts any icon into a
 * WPF image source. Each shell call returns a native icon handle, which is cloned into a managed
 * Icon and then destroyed. The conversion goes through a temporary GDI bitmap that is deleted once
 * the WPF bitmap exists.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using static Daldevel.Launcher.Native.Win32;

namespace Daldevel.Launcher.Native
{
    public static class ShellFileInfo
    {
        const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        public static Icon GetFolderIcon()
        {
            var fileInfo = new SHFILEINFO();
            // The icon is looked up for a real directory path with the directory attribute.
            SHGetFileInfo(@"C:\Windows", FILE_ATTRIBUTE_DIRECTORY, ref fileInfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x111u);

            // The clone is taken before DestroyIcon on the next line, so the returned Icon stays
            // usable after its source handle is freed.
            Icon icon = Icon.FromHandle(fileInfo.hIcon).Clone() as Icon;
            Win32.DestroyIcon(fileInfo.hIcon);
            return icon;
        }

        public static Icon GetSmallIconForExtension(string extension)
        {
            var fileInfo = new SHFILEINFO();
            // The extension string is passed in place of a file path.
            SHGetFileInfo(extension, FILE_ATTRIBUTE_NORMAL, ref fileInfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), 0x511u);

            Icon icon = Icon.FromHandle(fileInfo.hIcon).Clone() as Icon;
            Win32.DestroyIcon(fileInfo.hIcon);
            return icon;
        }

        public static ImageSource ToImageSource(this Icon icon)
        {
            var source = icon.ToBitmap().GetHbitmap();
            var src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(source, System.IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // The GDI bitmap from GetHbitmap is freed only after the BitmapSource exists; a failed
            // delete throws with the last Win32 error.
            if (!DeleteObject(source))
            {
                throw new System.ComponentModel.Win32Exception();
            }

            return src;
        }
    }
}
