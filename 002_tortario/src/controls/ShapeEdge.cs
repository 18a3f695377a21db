namespace tortario.controls
{
    /// <summary>
    /// The edge of a shape that snaps to the grid; Unknown means auto (the leading edge of the move).
    /// </summary>
    public enum ShapeEdge
    {
        Unknown,
        Left,
        Right,
        Top,
        Bottom,
        Any
    }
}
