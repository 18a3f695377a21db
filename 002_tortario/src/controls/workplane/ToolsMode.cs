namespace tortario.controls.workplane
{
    /// <summary>
    /// Sent to the engine as int.
    /// </summary>
    public enum ToolsMode
    {
        Select = 0,
        Color = 1
    }
}
