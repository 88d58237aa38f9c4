// Stands in for Silverlight 5's System.Windows drag-and-drop arguments: DragEventArgs, IDataObject, DataFormats (no registry serves Silverlight).
using System.Windows.Input;

namespace System.Windows
{
    /// <summary>
    /// IDataObject here declares only GetData(string) and GetDataPresent(string); Silverlight's
    /// also has GetFormats and SetData members.
    /// </summary>
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public interface IDataObject
    {
        object GetData(string format);
        bool GetDataPresent(string format);
    }

    public static class DataFormats
    {
        public static readonly string FileDrop = "FileDrop";
    }

    public sealed class DragEventArgs : RoutedEventArgs
    {
        readonly Point position;
        public DragEventArgs(IDataObject data, Point position) { Data = data; this.position = position; }
        public IDataObject Data { get; private set; }
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
        public Point GetPosition(UIElement relativeTo) { return MouseEventArgs.RootToElement(position, relativeTo); }
    }
}
