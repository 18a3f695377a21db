/*
 * Workplane-typed source that carries the path of its workplane file.
 */
namespace tortario.generators
{
    public class WorkplaneSource : Source
    {
        public string WorkplanePath { get; set; }

        public WorkplaneSource()
        {
            meshSourceType = MeshSourceType.Workplane;
        }
    }
}
