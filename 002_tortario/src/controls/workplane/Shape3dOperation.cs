namespace tortario.controls.workplane
{
    /// <summary>
    /// Operations that combine, place, split or change the visibility of selected 3D shapes.
    /// </summary>
    public enum Shape3dOperation
    {
        Union,
        Difference,
        Intersect,
        Repeat,
        GridPlace,
        RadialPlace,
        Group,
        SplitUp,
        ShapeFromBounds,
        ExtrudeSurfaces,
        RevolveSurfaces,
        SetIsVisible,
        SetIsHole
    }
}
