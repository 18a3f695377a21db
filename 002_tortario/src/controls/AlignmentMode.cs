namespace tortario.controls
{
    /// <summary>
    /// How plane items are aligned; the engine receives the name lower-cased, for example "centerx".
    /// </summary>
    public enum AlignmentMode
    {
        Left,
        Right,
        CenterX,
        Top,
        Bottom,
        CenterY
    }
}
