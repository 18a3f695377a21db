namespace tortario.controls
{
    /// <summary>
    /// The 3D shapes a workplane item can be. Names match the add-shape button keys; the
    /// lower-cased name is the engine command and the "shape_type" value.
    /// </summary>
    public enum Shape3dType
    {
        Unknown,
        Box,
        Cone,
        Cube,
        CuttingSurface,
        Cylinder,
        MeshFile,
        Prism,
        Pyramid,
        Sphere,
        Svg,
        Tetrahedron,
        Text,
        Torus,
        Trace,
        Tube
    }
}
