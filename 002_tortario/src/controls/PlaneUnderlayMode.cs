namespace tortario.controls
{
    /// <summary>
    /// Which plane the 2D shape editor shows beneath the current one.
    /// </summary>
    public enum PlaneUnderlayMode
    {
        None,
        Previous,
        Next,
        Index
    }
}
