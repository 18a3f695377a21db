/*
 * Model-typed source that carries the path of its model file.
 */
namespace tortario.generators
{
    public class ModelSource : Source
    {
        public string ModelPath { get; set; }

        public ModelSource()
        {
            meshSourceType = MeshSourceType.Model;
        }
    }
}
