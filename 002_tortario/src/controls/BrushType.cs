namespace tortario.controls
{
    /// <summary>
    /// What a brush stamp does with the plane items under it.
    /// </summary>
    public enum BrushType
    {
        Place,
        Union,
        Difference
    }
}
