/*
 * Tests that SourceMetrics.FromJson maps the engine's metrics JSON onto typed properties and that
 * incomplete or malformed input throws.
 */
using Microsoft.CSharp.RuntimeBinder;
using tortario.controls;
using Xunit;

namespace tortario.Tests
{
    public class SourceMetricsTests
    {
        // The engine's SOURCE_METRICS_CHANGED value, as the main window reads it.
        [Fact]
        public void FromJson_ReadsEngineMetrics()
        {
            SourceMetrics metrics = SourceMetrics.FromJson("{\"vertex_count\": 300, \"mesh_count\": 2, \"runtime_milliseconds\": 1234}");

            Assert.Equal(300, metrics.VertexCount);
            Assert.Equal(2, metrics.MeshCount);
            Assert.Equal(1234, metrics.RuntimeMilliseconds);
        }

        [Fact]
        public void FromJson_MissingKeyThrows()
        {
            // runtime_milliseconds is absent, and the RuntimeBinderException shows that the
            // missing key fails during dynamic member access.
            Assert.Throws<RuntimeBinderException>(() => SourceMetrics.FromJson("{\"vertex_count\": 3, \"mesh_count\": 1}"));
        }

        [Fact]
        public void FromJson_InvalidJsonThrows()
        {
            // The text stops after a colon, so parsing fails; ThrowsAny accepts any JsonException
            // subtype.
            Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => SourceMetrics.FromJson("{\"vertex_count\": "));
        }
    }
}
