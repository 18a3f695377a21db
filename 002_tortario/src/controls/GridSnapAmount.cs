namespace tortario.controls
{
    /// <summary>
    /// The fraction of a grid step that positions snap to.
    /// </summary>
    public enum GridSnapAmount
    {
        Full,
        Half,
        Quarter,
        Eighth
    }
}
