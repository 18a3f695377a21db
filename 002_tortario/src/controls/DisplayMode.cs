namespace tortario.controls
{
    /// <summary>
    /// How the viewer draws models; sent to the engine as its int value.
    /// </summary>
    public enum DisplayMode
    {
        Solid,
        Wireframe,
        SolidWireframe,
        SolidEdge
    }
}
