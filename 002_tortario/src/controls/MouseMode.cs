namespace tortario.controls
{
    /// <summary>
    /// What a press on the 2D shape editor's canvas does.
    /// </summary>
    public enum MouseMode
    {
        Select,
        Marker,
        PolygonDefine,
        Brush,
        Line
    }
}
