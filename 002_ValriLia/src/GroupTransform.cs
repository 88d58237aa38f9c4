namespace ValriLia
{
    /// <summary>
    /// The affine transform of a layer group when its layers are exported one by one (PSD
    /// export): a point (x, y) of a layer goes to (M11 x + M21 y + Cx, M12 x + M22 y + Cy).
    /// A new one is the identity.
    /// </summary>
    public class GroupTransform
    {
        public GroupTransform()
        {
            M11 = 1;
            M22 = 1;
        }

        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double Cx { get; set; }
        public double Cy { get; set; }
    }
}
