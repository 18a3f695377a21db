namespace tortario.controls
{
    /// <summary>
    /// The kinds of plane path; the lower-cased name is the "path_type" value.
    /// </summary>
    public enum PathType
    {
        Unknown,
        Line,
        Curve3,
        Curve4
    }
}
