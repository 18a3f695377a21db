namespace tortario.controls
{
    /// <summary>
    /// Whether an editor item is a shape or a path.
    /// </summary>
    public enum SvgEditorItemType
    {
        Unknown,
        Shape,
        Path
    }
}
