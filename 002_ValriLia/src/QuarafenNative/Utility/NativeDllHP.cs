using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Resources;

namespace QuarafenNative.Utility
{
    /// <summary>
    /// Where the native helper programs (twwconvert86, ffmpeg, ffprobe, gswin32c/gswin64c) and
    /// their files (the ICC profiles ...) are: the CALTEVO folder in My Documents, which the
    /// program fills with what it downloads.
    /// </summary>
    public static class NativeDllHP
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

        static string Folder
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}CALTEVO", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Path.DirectorySeparatorChar);
            }
        }

        /// <summary>The full path of a file in the folder.</summary>
        public static string GetCALTEVOPath(string fileName)
        {
            return Folder + "\\" + fileName;
        }

        /// <summary>
        /// The folder with a closing backslash, so that a command line can put a program's name
        /// right after it ("call %nav%twwconvert86").
        /// </summary>
        public static string GetCALTEVONavPath()
        {
            return Folder + "\\";
        }

        /// <summary>
        /// The path of a program in the folder as it can stand unquoted in a command line: on
        /// Windows the short (8.3) form of an existing file, which has no blanks; otherwise, or
        /// when the file is not there yet, the full path. File.Exists works on either.
        /// </summary>
        public static string GetCALTEVOPathForCommand(string fileName)
        {
            string path = GetCALTEVOPath(fileName);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && File.Exists(path))
            {
                try
                {
                    StringBuilder shortPath = new StringBuilder(1024);
                    int length = GetShortPathName(path, shortPath, shortPath.Capacity);
                    if (length > 0 && length < shortPath.Capacity)
                    {
                        return shortPath.ToString();
                    }
                }
                catch (Exception)
                {
                    // No short names here: the full path is used.
                }
            }
            return path;
        }

        /// <summary>
        /// Copies resources of the application package (paths such as "Assets/name.png") into
        /// the folder, by their file names, where they are not there yet.
        /// </summary>
        public static void SetupNativeResourceFolder(string[] resources)
        {
            if (resources == null)
            {
                return;
            }
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }
            foreach (string resource in resources)
            {
                string target = GetCALTEVOPath(Path.GetFileName(resource));
                if (File.Exists(target))
                {
                    continue;
                }
                StreamResourceInfo info = Application.GetResourceStream(new Uri(resource, UriKind.Relative));
                if (info == null || info.Stream == null)
                {
                    continue;
                }
                using (Stream source = info.Stream)
                using (FileStream file = File.Create(target))
                {
                    source.CopyTo(file);
                }
            }
        }
    }
}
