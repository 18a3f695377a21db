/*
 * Product-series source holding a series path, which starts empty, and a template flag, which
 * starts false.
 */
namespace tortario.generators
{
    public class SeriesSource : Source
    {
        public bool IsTemplate { get; set; }
        public string SeriesPath { get; set; }

        public SeriesSource()
        {
            IsTemplate = false;
            meshSourceType = MeshSourceType.ProductSeries;
            SeriesPath = "";
        }
    }
}
