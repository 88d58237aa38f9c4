// Stands in for Silverlight 5's COM automation (System.Runtime.InteropServices.Automation.AutomationFactory) and the COM
// objects the project creates through it: WScript.Shell, Shell.Application, Scripting.FileSystemObject, Excel.Application.
// There is no COM here: each ProgId gets a class that does the same work on this machine; command lines run through /bin/sh.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Runtime.InteropServices.Automation
{
    public static class AutomationFactory
    {
        /// <summary>
        /// Always true in this stub. In Silverlight it is true only when the application runs with
        /// elevated trust on Windows.
        /// </summary>
        public static bool IsAvailable { get { return true; } }

        public static dynamic CreateObject(string progID)
        {
            switch ((progID ?? "").ToLowerInvariant())
            {
                case "wscript.shell": return new WScriptShell();
                case "shell.application": return new ShellApplication();
                case "scripting.filesystemobject": return new FileSystemObject();
                case "excel.application": return new ExcelApplication();
            }
            throw new COMException("There is no automation server for the ProgId " + progID + ".");
        }

        /// <summary>
        /// This stub creates a new object, like CreateObject. Silverlight's GetObject instead
        /// returns an instance of the server that is already running, and fails when none is.
        /// </summary>
        public static dynamic GetObject(string progID) { return CreateObject(progID); }
    }

    /// <summary>Runs Windows command lines (cmd's syntax as the project writes it) through /bin/sh, with the Windows tools mapped
    /// to the programs that do their work here: twwconvert86 to ImageMagick's convert (by its path where it is there, as
    /// another program of that name may come first on the PATH), ffmpeg/ffprobe to ffmpeg's, gswin32c/gswin64c to gs, and
    /// the maker's w2p to its replacement w2p.sh (LibreOffice and Ghostscript), which the build puts beside this assembly.</summary>
    public static class WindowsCommand
    {
        static readonly string[][] tools =
        {
            new[] { "twwconvert86", File.Exists("/usr/bin/convert") ? "/usr/bin/convert" : "convert" }, new[] { "ffmpeg", "ffmpeg" }, new[] { "ffprobe", "ffprobe" },
            new[] { "gswin32c", "gs" }, new[] { "gswin64c", "gs" },
            new[] { "w2p", "sh \"" + Path.Combine(Path.GetDirectoryName(new Uri(typeof(WindowsCommand).Assembly.CodeBase).LocalPath), "Sdk", "Automation", "w2p.sh") + "\"" },
        };

        /// <summary>The sh form of a command line: "cmd /c" dropped, set/call/md/rd/del/copy/move turned into sh, %VAR% into ${VAR},
        /// Windows paths into this machine's (backslashes to slashes, drive letters dropped), the tools mapped.</summary>
        public static string ToShell(string commandLine)
        {
            string s = commandLine.Trim();
            s = Regex.Replace(s, @"^((""?[^""\s]*\\)?cmd(\.exe)?""?\s+)?/c\s*", "", RegexOptions.IgnoreCase);
            s = string.Join(" && ", Regex.Split(s, @"\s*&&\s*").Select(Part));
            s = s.Replace('\\', '/');
            s = Regex.Replace(s, @"(?<=^|[\s""'=])[A-Za-z]:/", "/");
            foreach (var t in tools)
            {
                s = Regex.Replace(s, @"(?<=^|[\s&=])""[^""]*?\b" + t[0] + @"(\.exe)?""", t[1], RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"(?<=^|[\s&=])[^\s""&|;]*?\b" + t[0] + @"(\.exe)?(?=[\s""&|;]|$)", t[1], RegexOptions.IgnoreCase);
            }
            return Regex.Replace(s, @"%(\w+)%", "${$1}");
        }

        static string Part(string p)
        {
            Match m;
            if ((m = Regex.Match(p, @"^set\s+(\w+)=(.*)$", RegexOptions.IgnoreCase)).Success) return "export " + m.Groups[1].Value + "=" + Quote(m.Groups[2].Value);
            if ((m = Regex.Match(p, @"^call\s+(.*)$", RegexOptions.IgnoreCase)).Success) return m.Groups[1].Value;
            if ((m = Regex.Match(p, @"^(md|mkdir)\s+(.*)$", RegexOptions.IgnoreCase)).Success) return "mkdir -p " + m.Groups[2].Value;
            if ((m = Regex.Match(p, @"^(rd|rmdir)\s+((/\w)+\s+)?(.*)$", RegexOptions.IgnoreCase)).Success) return "rm -rf " + m.Groups[4].Value;
            if ((m = Regex.Match(p, @"^del\s+((/\w)+\s+)?(.*)$", RegexOptions.IgnoreCase)).Success) return "rm -f " + m.Groups[3].Value;
            if ((m = Regex.Match(p, @"^copy\s+((/\w)+\s+)?(.*)$", RegexOptions.IgnoreCase)).Success) return "cp -f " + m.Groups[3].Value;
            if ((m = Regex.Match(p, @"^move\s+((/\w)+\s+)?(.*)$", RegexOptions.IgnoreCase)).Success) return "mv -f " + m.Groups[3].Value;
            return p;
        }

        static string Quote(string v)
        {
            v = v.Trim();
            return v.StartsWith("\"") ? v : "\"" + v + "\"";
        }

        /// <summary>Starts the command line through /bin/sh in the given folder (or the current one).</summary>
        public static Process Start(string commandLine, string workingDirectory, bool redirect)
        {
            string script = Path.Combine(Path.GetTempPath(), "cmd-" + Guid.NewGuid().ToString("N") + ".sh");
            File.WriteAllText(script, ToShell(commandLine) + "\nstatus=$?\nrm -f \"$0\"\nexit $status\n");
            var info = new ProcessStartInfo("/bin/sh", "\"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = redirect, RedirectStandardError = redirect };
            if (!string.IsNullOrEmpty(workingDirectory)) info.WorkingDirectory = workingDirectory.Replace('\\', '/');
            return Process.Start(info);
        }

        /// <summary>Runs a program with its arguments as ShellExecute did: a URL or a document goes to OpenedDocuments (there is no browser here).</summary>
        public static int ShellExecute(string file, string arguments, string directory, bool wait)
        {
            if (Regex.IsMatch(file ?? "", @"^[a-z]+://", RegexOptions.IgnoreCase) || Regex.IsMatch(file ?? "", @"\.(html?|txt|pdf|jpg|png|docx?|xlsx?)$", RegexOptions.IgnoreCase))
            {
                lock (OpenedDocuments) OpenedDocuments.Add(file);
                return 0;
            }
            string name = (file ?? "").Replace('\\', '/');
            if (name.Contains(" ") && !name.StartsWith("\"")) name = "\"" + name + "\"";
            using (var p = Start(name + " " + arguments, directory, false))
            {
                if (!wait) return 0;
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>The URLs and documents that were handed to the shell to open, in order.</summary>
        public static readonly List<string> OpenedDocuments = new List<string>();
    }

    /// <summary>WScript.Shell: Run, Exec and the registry (kept in a file under the user's folder).</summary>
    public sealed class WScriptShell : IDisposable
    {
        static readonly string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Silverlight", "registry.txt");

        public int Run(string command) { return Run(command, 1, false); }
        public int Run(string command, int windowStyle) { return Run(command, windowStyle, false); }

        /// <summary>
        /// windowStyle is ignored here, and no window is shown. The real WScript.Shell Run uses it
        /// to choose how the program's window appears.
        /// </summary>
        public int Run(string command, int windowStyle, bool waitOnReturn)
        {
            using (var p = WindowsCommand.Start(command, null, false))
            {
                if (!waitOnReturn) return 0;
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public WshExec Exec(string command) { return new WshExec(WindowsCommand.Start(command, null, true)); }

        public string ExpandEnvironmentStrings(string text)
        {
            return Regex.Replace(text, @"%(\w+)%", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
        }

        public object RegRead(string name)
        {
            object v;
            var reg = Registry();
            string k = Key(name);
            // HKEY_CLASSES_ROOT reads the user's SOFTWARE\Classes, then the machine's.
            if (reg.TryGetValue(k, out v) || k.StartsWith("HKEY_CLASSES_ROOT\\") && (reg.TryGetValue("HKEY_CURRENT_USER\\SOFTWARE\\CLASSES\\" + k.Substring(18), out v)
                || reg.TryGetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\CLASSES\\" + k.Substring(18), out v))) return v;
            // A missing key is the system's "file not found" (0x80070002), which reaches .NET as FileNotFoundException.
            throw new FileNotFoundException("Unable to open registry key \"" + name + "\" for reading.");
        }

        public void RegWrite(string name, object value) { RegWrite(name, value, "REG_SZ"); }

        /// <summary>
        /// Only REG_DWORD is kept as a number; every other type is stored as text. A name ending in
        /// a backslash is stored as an ordinary entry, whereas the real RegWrite creates a key for
        /// it.
        /// </summary>
        public void RegWrite(string name, object value, string type)
        {
            var reg = Registry();
            reg[Key(name)] = type == "REG_DWORD" ? (object)Convert.ToInt32(value) : Convert.ToString(value);
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            File.WriteAllLines(store, reg.Select(kv => kv.Key + "\t" + (kv.Value is int ? "D" : "S") + "\t" + Convert.ToString(kv.Value).Replace("\n", " ")));
        }

        public void RegDelete(string name)
        {
            var reg = Registry();
            if (!reg.Remove(Key(name))) throw new COMException("Unable to remove registry key \"" + name + "\".");
            File.WriteAllLines(store, reg.Select(kv => kv.Key + "\t" + (kv.Value is int ? "D" : "S") + "\t" + Convert.ToString(kv.Value)));
        }

        static string Key(string name)
        {
            string k = name.Replace('/', '\\').ToUpperInvariant();
            foreach (var a in new[] { new[] { "HKCU\\", "HKEY_CURRENT_USER\\" }, new[] { "HKLM\\", "HKEY_LOCAL_MACHINE\\" }, new[] { "HKCR\\", "HKEY_CLASSES_ROOT\\" } })
                if (k.StartsWith(a[0])) k = a[1] + k.Substring(a[0].Length);
            return k;
        }

        static Dictionary<string, object> Registry()
        {
            var reg = new Dictionary<string, object>();
            if (File.Exists(store))
                foreach (var line in File.ReadAllLines(store))
                {
                    var f = line.Split('\t');
                    if (f.Length == 3) reg[f[0]] = f[1] == "D" ? (object)int.Parse(f[2]) : f[2];
                }
            return reg;
        }

        public void Dispose() { }
    }

    public sealed class WshExec
    {
        readonly Process process;
        internal WshExec(Process p)
        {
            process = p;
            StdOut = new TextStream(p.StandardOutput);
            StdErr = new TextStream(p.StandardError);
        }
        public TextStream StdOut { get; private set; }
        public TextStream StdErr { get; private set; }
        public int Status { get { return process.HasExited ? 1 : 0; } }
        public int ExitCode { get { return process.HasExited ? process.ExitCode : 0; } }
        public int ProcessID { get { return process.Id; } }
        public void Terminate() { if (!process.HasExited) process.Kill(); }
    }

    public sealed class TextStream
    {
        readonly TextReader reader;
        internal TextStream(TextReader r) { reader = r; }
        public bool AtEndOfStream { get { return reader.Peek() < 0; } }
        public string ReadAll() { return reader.ReadToEnd(); }
        public string ReadLine() { return reader.ReadLine(); }
    }

    /// <summary>Shell.Application: ShellExecute and the folder view's details.</summary>
    public sealed class ShellApplication : IDisposable
    {
        public void ShellExecute(string file) { ShellExecute(file, "", "", "open", 1); }
        public void ShellExecute(string file, string arguments) { ShellExecute(file, arguments, "", "open", 1); }
        public void ShellExecute(string file, string arguments, string directory) { ShellExecute(file, arguments, directory, "open", 1); }
        public void ShellExecute(string file, string arguments, string directory, string operation) { ShellExecute(file, arguments, directory, operation, 1); }
        /// <summary>
        /// operation and show are ignored, so a verb such as "print" or "runas" acts like "open".
        /// The real ShellExecute passes both to the shell.
        /// </summary>
        public void ShellExecute(string file, string arguments, string directory, string operation, int show)
        {
            WindowsCommand.ShellExecute(file, arguments ?? "", directory, false);
        }

        /// <summary>
        /// Only an existing directory path gives a folder here. A special-folder constant passed as
        /// a number becomes a digit string and gives null, whereas the real NameSpace resolves such
        /// constants to folders.
        /// </summary>
        public ShellFolder NameSpace(object folder)
        {
            string path = Convert.ToString(folder);
            return Directory.Exists(path) ? new ShellFolder(path) : null;
        }

        public void Dispose() { }
    }

    public sealed class ShellFolder
    {
        internal ShellFolder(string path) { Path = path; }
        public string Path { get; private set; }
        public string Title { get { return new DirectoryInfo(Path).Name; } }

        public ShellFolderItem ParseName(string name)
        {
            string full = System.IO.Path.Combine(Path, name);
            return File.Exists(full) || Directory.Exists(full) ? new ShellFolderItem(full) : null;
        }

        /// <summary>The detail columns: 0 name, 1 size, 2 type, 31 dimensions ("W x H", read from the image).</summary>
        public string GetDetailsOf(ShellFolderItem item, int column)
        {
            // With no item, only column 0 has a header here. The shell names every column.
            if (item == null) return column == 0 ? "Name" : "";
            switch (column)
            {
                case 0: return item.Name;
                case 1: return File.Exists(item.Path) ? (new FileInfo(item.Path).Length / 1024 + 1) + " KB" : "";
                case 2: return System.IO.Path.GetExtension(item.Path).TrimStart('.').ToUpperInvariant() + " File";
                case 31:
                    try
                    {
                        using (var img = System.Drawing.Image.FromFile(item.Path))
                            return "\u202A" + img.Width + " x " + img.Height + "\u202C";
                    }
                    catch { return ""; }
            }
            // Columns other than 0, 1, 2 and 31 give an empty string here, while the shell fills
            // many more.
            return "";
        }
    }

    public sealed class ShellFolderItem
    {
        internal ShellFolderItem(string path) { Path = path; }
        public string Path { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }
        public bool IsFolder { get { return Directory.Exists(Path); } }
    }

    /// <summary>Scripting.FileSystemObject: drives and folders of this machine.</summary>
    public sealed class FileSystemObject : IDisposable
    {
        /// <summary>
        /// Lists only fixed drives that are ready. The real Drives collection also holds removable,
        /// network and optical drives, including ones not ready.
        /// </summary>
        public IEnumerable<FsoDrive> Drives
        {
            get { return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => new FsoDrive(d)).ToList(); }
        }

        public FsoFolder GetFolder(string path)
        {
            string p = path.Replace('\\', '/');
            p = Regex.Replace(p, @"^[A-Za-z]:/", "/");
            if (!Directory.Exists(p)) throw new COMException("Path not found");
            return new FsoFolder(new DirectoryInfo(p));
        }

        public bool FolderExists(string path) { return Directory.Exists(path); }
        public bool FileExists(string path) { return File.Exists(path); }
        public void Dispose() { }
    }

    public sealed class FsoDrive
    {
        readonly DriveInfo drive;
        internal FsoDrive(DriveInfo d) { drive = d; }
        /// <summary>
        /// The root "/" stands for C, and any other mount point gives its last folder name rather
        /// than a letter.
        /// </summary>
        public string DriveLetter { get { return drive.Name == "/" ? "C" : drive.Name.Trim('/').Split('/').Last(); } }
        public string VolumeName { get { return drive.VolumeLabel == drive.Name ? "" : drive.VolumeLabel; } }
        public string Path { get { return drive.Name; } }
        public bool IsReady { get { return drive.IsReady; } }
    }

    public sealed class FsoFolder
    {
        readonly DirectoryInfo dir;
        internal FsoFolder(DirectoryInfo d) { dir = d; }
        public string Name { get { return dir.Name; } }
        public string Path { get { return dir.FullName; } }
        /// <summary>
        /// A name starting with a dot also counts as Hidden here, on top of the folder's own
        /// attributes.
        /// </summary>
        public int Attributes { get { return (int)dir.Attributes | (dir.Name.StartsWith(".") ? (int)FileAttributes.Hidden : 0); } }
        /// <summary>
        /// Subfolders are sorted by name, and a folder that cannot be read gives none here. The
        /// real FileSystemObject raises a permission error instead.
        /// </summary>
        public IEnumerable<FsoFolder> SubFolders
        {
            get
            {
                try { return dir.GetDirectories().OrderBy(d => d.Name).Select(d => new FsoFolder(d)).ToList(); }
                catch (UnauthorizedAccessException) { return new FsoFolder[0]; }
            }
        }
    }
}
