namespace ValriLia
{
    /// <summary>
    /// How CompressWindow saves an image: compressed, at the original size, or into a snapshot.
    /// </summary>
    public enum CompressMode
    {
        mat,
        big,
        snap,
    }

    /// <summary>
    /// How TogroupWindow groups the selected layers: only group them, group them as a series
    /// next to each other, or as a series that takes the whole row.
    /// </summary>
    public enum TogroupMode
    {
        MatOnly,
        NextToMat,
        NextToMatFullRow,
    }
}
