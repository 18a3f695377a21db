/*
 * Holds three counts reported for a mesh source and builds them from JSON text that uses
 * snake_case keys.
 */
using Newtonsoft.Json;

namespace tortario.controls
{
    public class SourceMetrics
    {
        public int RuntimeMilliseconds { get; set; }
        public int MeshCount { get; set; }
        public int VertexCount { get; set; }

        public SourceMetrics()
        {
        }

        public static SourceMetrics FromJson(string jsonText)
        {
            var result = new SourceMetrics();

            // Parsing without a target type lets the snake_case JSON keys be read as dynamic
            // members, and each value is converted to int when assigned.
            dynamic dynamicObject = JsonConvert.DeserializeObject(jsonText);

            result.VertexCount = dynamicObject.vertex_count;
            result.MeshCount = dynamicObject.mesh_count;
            result.RuntimeMilliseconds = dynamicObject.runtime_milliseconds;

            return result;
        }
    }
}
