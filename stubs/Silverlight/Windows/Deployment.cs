// Stands in for Silverlight 5's System.Windows.Deployment: the current deployment and its dispatcher (no registry serves Silverlight).
namespace System.Windows
{
    public sealed partial class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();
        public static Deployment Current { get { return current; } }
    }
}
