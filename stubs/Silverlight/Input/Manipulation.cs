// Stands in for Silverlight 5's System.Windows.Input manipulation (touch) events; no touch device is here, so they are never raised (no registry serves Silverlight).
namespace System.Windows.Input
{
    public sealed class ManipulationDelta
    {
        public Point Translation { get; internal set; }
        public Point Scale { get; internal set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
        public Point ManipulationOrigin { get; internal set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
        public ManipulationDelta DeltaManipulation { get; internal set; }
        public ManipulationDelta CumulativeManipulation { get; internal set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
        public ManipulationDelta TotalManipulation { get; internal set; }
    }
}
