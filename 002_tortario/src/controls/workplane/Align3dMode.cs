namespace tortario.controls.workplane
{
    /// <summary>
    /// Sent to the engine as int.
    /// </summary>
    public enum Align3dMode
    {
        Min,
        Center,
        Max,
        Connect
    }
}
