// Stands in for Silverlight 5's OpenFileDialog and SaveFileDialog. No one sits at a screen here: the host, a test or the
// caller queues the answer beforehand (NextFiles); ShowDialog takes the next answer and returns true, or false when none is queued.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Controls
{
    public sealed class OpenFileDialog
    {
        /// <summary>The files that the next ShowDialog calls choose, one array per call.</summary>
        public static readonly Queue<string[]> NextFiles = new Queue<string[]>();

        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool Multiselect { get; set; }
        public string InitialDirectory { get; set; }
        public FileInfo File { get; private set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        public bool? ShowDialog()
        {
            File = null;
            Files = null;
            if (NextFiles.Count == 0) return false;
            var files = NextFiles.Dequeue().Select(f => new FileInfo(f)).ToList();
            if (files.Count == 0) return false;
            File = files[0];
            Files = Multiselect ? files : files.Take(1).ToList();
            return true;
        }
    }

    public sealed class SaveFileDialog
    {
        /// <summary>The paths that the next ShowDialog calls choose, one per call.</summary>
        public static readonly Queue<string> NextFiles = new Queue<string>();

        string path;

        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string DefaultExt { get; set; }
        public string DefaultFileName { get; set; }
        public string SafeFileName { get { return path == null ? "" : Path.GetFileName(path); } }

        public bool? ShowDialog()
        {
            path = null;
            if (NextFiles.Count == 0) return false;
            path = NextFiles.Dequeue();
            if (!string.IsNullOrEmpty(DefaultExt) && Path.GetExtension(path) == "") path += "." + DefaultExt.TrimStart('.');
            return true;
        }

        /// <summary>Creates (or empties) the chosen file and opens it for writing.</summary>
        public Stream OpenFile()
        {
            if (path == null) throw new InvalidOperationException("No file has been chosen.");
            return new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
        }
    }
}
