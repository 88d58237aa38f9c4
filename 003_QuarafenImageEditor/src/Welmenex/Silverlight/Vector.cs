namespace Welmenex.Silverlight
{
    /// <summary>
    /// An integer two-dimensional vector: a point or an offset in pixels.
    /// </summary>
    public struct Vector
    {
        public static readonly Vector Zero = new Vector(0, 0);

        public int X { get; set; }
        public int Y { get; set; }

        public Vector(int x, int y) : this()
        {
            X = x;
            Y = y;
        }
    }
}
