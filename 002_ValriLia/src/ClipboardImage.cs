/*
 * Reads an image from the Windows clipboard through user32 and kernel32 calls and returns it as a
 * BitmapSource, or returns null with a reason in LastError. GetImage opens the clipboard and
 * checks which formats are present. It then tries the registered "PNG" format, then "image/png",
 * then CF_DIB, then a CF_HDROP file list, and returns the first result that decodes. Each Try
 * method copies the clipboard's global memory block through ReadHGlobal and writes LastError when
 * it fails. The clipboard is closed in a finally block after every successful open.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    public static class ClipboardImage
    {
        // ========= P/Invoke：旧式全局格式 + 命名格式（PNG）+ 文件格式 =========
        [DllImport("user32.dll", SetLastError = true)] private static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("user32.dll")] private static extern bool CloseClipboard();
        [DllImport("user32.dll")] private static extern bool IsClipboardFormatAvailable(int format);
        [DllImport("user32.dll")] private static extern IntPtr GetClipboardData(int format);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern uint RegisterClipboardFormat(string format);
        [DllImport("kernel32.dll")] private static extern IntPtr GlobalLock(IntPtr hMem);
        [DllImport("kernel32.dll")] private static extern bool GlobalUnlock(IntPtr hMem);
        [DllImport("kernel32.dll")] private static extern uint GlobalSize(IntPtr hMem);

        private const int CF_DIB = 8;
        private const int CF_HDROP = 15;

        /// <summary>
        /// These are the extensions TryGetFileImage accepts, compared case-insensitively; other
        /// files are only collected for the error message.
        /// </summary>
        private static readonly string[] ImageExts =
            new[] { ".png", ".jpg", ".jpeg", ".jpe", ".jfif" };

        /// <summary>每次调用更新的错误说明；为空表示成功。</summary>
        public static string LastError { get; private set; }

        /// <summary>
        /// 从系统剪贴板取图片。优先级：PNG(原始) > CF_DIB(位图复制) > CF_HDROP(资源管理器复制的文件)。
        /// DIB 自己解析。
        /// </summary>
        public static BitmapSource GetImage()
        {
            // LastError is reset on entry so that a message from a previous call does not carry
            // over.
            LastError = null;
            // SetLastError=true on the import is what lets GetLastWin32Error report why the open
            // failed.
            if (!OpenClipboard(IntPtr.Zero))
            {
                LastError = "OpenClipboard失败，错误码 " + Marshal.GetLastWin32Error();
                return null;
            }
            try
            {
                int pngFormat = (int)RegisterClipboardFormat("PNG");
                int imagePng = (int)RegisterClipboardFormat("image/png");
                bool hasDib = IsClipboardFormatAvailable(CF_DIB);
                bool hasPng = pngFormat != 0 && IsClipboardFormatAvailable(pngFormat);
                bool hasImagePng = imagePng != 0 && IsClipboardFormatAvailable(imagePng);
                bool hasHdrop = IsClipboardFormatAvailable(CF_HDROP);

                // All four flags go into the message, so the caller can see which formats were
                // checked.
                if (!hasDib && !hasPng && !hasImagePng && !hasHdrop)
                {
                    LastError = "剪贴板无图片格式(CF_DIB=" + hasDib + ", PNG=" + hasPng + ", image/png=" + hasImagePng + ", 文件=" + hasHdrop + ")";
                    return null;
                }

                // 专门的PNG命名格式（浏览器/画图复制常用）
                if (hasPng)
                {
                    var r = TryGetPng(pngFormat);
                    if (r != null) return r;
                }
                if (hasImagePng)
                {
                    var r = TryGetPng(imagePng);
                    if (r != null) return r;
                }

                // 系统复制的位图
                if (hasDib)
                {
                    var r = TryGetDib();
                    if (r != null) return r;
                }

                // 资源管理器“复制图片（文件）”
                if (hasHdrop)
                {
                    var r = TryGetFileImage();
                    if (r != null) return r;
                }

                // A generic message is written only when no attempt left a more specific one.
                if (LastError == null) LastError = "图片读取失败";
                return null;
            }
            catch (Exception ex)
            {
                LastError = "异常: " + ex.Message;
                return null;
            }
            finally
            {
                // The early return on a failed open sits outside the try, so CloseClipboard runs
                // only when the clipboard was actually opened.
                CloseClipboard();
            }
        }

        private static BitmapSource TryGetPng(int fmt)
        {
            // The handle belongs to the clipboard; ReadHGlobal copies the bytes so the decoder
            // does not depend on that memory after CloseClipboard.
            var data = ReadHGlobal(GetClipboardData(fmt));
            if (data == null || data.Length == 0) { LastError = "PNG数据为空"; return null; }
            try
            {
                var img = new BitmapImage();
                using (var ms = new MemoryStream(data)) img.SetSource(ms);
                return img;
            }
            catch (Exception ex) { LastError = "PNG解码失败: " + ex.Message; return null; }
        }

        /// <summary>CF_HDROP: 读取剪贴板里的第一个图片文件。</summary>
        private static BitmapSource TryGetFileImage()
        {
            var data = ReadHGlobal(GetClipboardData(CF_HDROP));
            // A DROPFILES header is 20 bytes: pFiles at offset 0, a point at 4, fNC at 12 and
            // fWide at 16.
            if (data == null || data.Length < 20) { LastError = "HDROP数据为空"; return null; }
            int pFiles = BitConverter.ToInt32(data, 0);
            int fWide = BitConverter.ToInt32(data, 16);
            // pFiles must point past the header and still inside the buffer, or the path list
            // cannot be read.
            if (pFiles < 20 || pFiles >= data.Length)
            {
                LastError = "HDROP头非法(pFiles=" + pFiles + ")";
                return null;
            }
            if (fWide == 0) { LastError = "HDROP为ANSI路径，不支持"; return null; }

            // The file list is a run of null-terminated UTF-16 strings ended by an extra null, so
            // splitting on '\0' and stopping at the first empty entry yields each path.
            string all = System.Text.Encoding.Unicode.GetString(data, pFiles, data.Length - pFiles);
            string[] paths = all.Split('\0');
            string imagePath = null;
            string otherFiles = null;
            foreach (var p in paths)
            {
                if (string.IsNullOrEmpty(p)) break;
                string ext = System.IO.Path.GetExtension(p);
                bool isImage = false;
                foreach (var e in ImageExts)
                {
                    if (string.Equals(ext, e, StringComparison.OrdinalIgnoreCase)) { isImage = true; break; }
                }
                // Only the first image path is kept; any later image and every non-image file is
                // appended to otherFiles, separated by ';'.
                if (isImage && imagePath == null) imagePath = p;
                else otherFiles = otherFiles == null ? p : otherFiles + ";" + p;
            }
            if (imagePath == null)
            {
                LastError = "剪贴板文件中无图片" + (otherFiles == null ? "" : "(" + otherFiles + ")");
                return null;
            }
            try
            {
                var img = new BitmapImage();
                using (var fs = File.OpenRead(imagePath)) img.SetSource(fs);
                return img;
            }
            catch (Exception ex) { LastError = "图片文件读取失败(" + imagePath + "): " + ex.Message; return null; }
        }

        private static BitmapSource TryGetDib()
        {
            var data = ReadHGlobal(GetClipboardData(CF_DIB));
            // 40 bytes is the size of a BITMAPINFOHEADER, the smallest header this parser accepts.
            if (data == null || data.Length < 40) { LastError = "DIB数据为空"; return null; }

            // The header offsets are biSize at 0, biWidth at 4, biHeight at 8, biBitCount at 14
            // and biCompression at 16.
            int biSize = BitConverter.ToInt32(data, 0);
            int width = BitConverter.ToInt32(data, 4);
            int height = BitConverter.ToInt32(data, 8);   // 正=底-up, 负=顶-down
            short bitCount = BitConverter.ToInt16(data, 14);
            int compression = BitConverter.ToInt32(data, 16);

            if (biSize < 40 || width <= 0 || height == 0)
            {
                LastError = "DIB头非法(biSize=" + biSize + ", width=" + width + ", height=" + height + ")";
                return null;
            }

            int absH = Math.Abs(height);
            bool topDown = height < 0;

            // Only uncompressed (BI_RGB, value 0) 24 or 32 bpp data is accepted; any other bit
            // depth or compression returns null.
            if ((bitCount != 24 && bitCount != 32) || compression != 0)
            {
                LastError = "DIB格式不支持(bitCount=" + bitCount + ", compression=" + compression + ")";
                return null;
            }

            int bytesPerPixel = bitCount / 8;
            // For example, width 3 at 24 bpp gives (72+31)/32*4 = 12 bytes per row: 9 bytes of
            // pixels and 3 bytes of padding.
            int stride = ((width * bitCount + 31) / 32) * 4;  // DIB 行按 4 字节对齐
            int pixelOffset = biSize;                          // 调色板(16/24bpp没有)

            var bmp = new WriteableBitmap(width, absH);
            int[] px = bmp.Pixels;

            for (int y = 0; y < absH; y++)
            {
                // DIB 默认底朝上；height<0 时顶朝上
                int srcRow = topDown ? y : (absH - 1 - y);
                int rowStart = pixelOffset + srcRow * stride;
                // If the buffer is shorter than the header promises, the loop stops, and rows past
                // the end of the data are not written.
                if (rowStart + stride > data.Length) break;

                for (int x = 0; x < width; x++)
                {
                    int i = rowStart + x * bytesPerPixel;
                    byte b = data[i];
                    byte g = data[i + 1];
                    byte r = data[i + 2];
                    // 32bpp 常见的 alpha=0 其实是忽略位，当作不透明
                    byte a = bytesPerPixel == 4 ? data[i + 3] : (byte)255;
                    // As a result, a pixel whose stored alpha is 0 is written as fully opaque.
                    if (a == 0) a = 255;

                    // 预乘 alpha；WriteableBitmap.Pixels 是 BGRA32(预乘)
                    int pr = r * a / 255, pg = g * a / 255, pb = b * a / 255;
                    // When a is 128 or more the shift makes the int negative, but the bit pattern
                    // is still the intended ARGB value.
                    px[y * width + x] = (a << 24) | (pr << 16) | (pg << 8) | pb;
                }
            }
            // Invalidate makes the bitmap redraw with the values written into Pixels.
            bmp.Invalidate();
            return bmp;
        }

        /// <summary>
        /// ReadHGlobal returns null for a zero handle, a failed lock or a zero size. GlobalSize can
        /// report more bytes than the data uses, so callers validate the headers instead of
        /// trusting the length.
        /// </summary>
        private static byte[] ReadHGlobal(IntPtr hMem)
        {
            if (hMem == IntPtr.Zero) return null;
            IntPtr locked = GlobalLock(hMem);
            if (locked == IntPtr.Zero) return null;
            try
            {
                uint size = GlobalSize(hMem);
                if (size == 0) return null;
                byte[] buf = new byte[size];
                Marshal.Copy(locked, buf, 0, (int)size);
                return buf;
            }
            finally { GlobalUnlock(hMem); }
        }
    }
}
