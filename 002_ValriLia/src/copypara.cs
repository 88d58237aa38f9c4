/*
 * Holds a source path and a target path as a settable pair; the public constructor sets both,
 * while the private parameterless one stops outside code from creating an empty instance.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

#endregion

namespace ValriLia {
    public class copypara {
        private copypara() {
        }

        public copypara(string sourcePath, string targetPath) {
            SourcePath = sourcePath;
            TargetPath = targetPath;
        }

        public string SourcePath { get; set; }

        public string TargetPath { get; set; }
    }
}
