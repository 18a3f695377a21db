namespace tortario.controls
{
    /// <summary>
    /// The 2D shapes a plane item can be. The lower-cased name is the "shape_type" the engine
    /// stores; Unknown must stay first (0), since a failed parse of a shape name yields it.
    /// </summary>
    public enum ShapeType
    {
        Unknown,
        Capsule,
        Chevron,
        Circle,
        Ellipse,
        EllipseRing,
        Hexagon,
        Pentagon,
        Polygon,
        Rectangle,
        Rhombus,
        Ring,
        RingWedge,
        Square,
        Svg,
        Text,
        Trapezoid,
        Triangle,
        Wedge
    }
}
