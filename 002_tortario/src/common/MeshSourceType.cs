namespace tortario
{
    /// <summary>
    /// Kind of source. Unknown stays last: the "+" list preselects its first value.
    /// </summary>
    public enum MeshSourceType
    {
        Model,
        Script,
        ProductSeries,
        Workplane,
        Unknown
    }
}
