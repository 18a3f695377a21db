/*
 * Checks that a dictionary packed by EventValues.Pack comes back unchanged from
 * EventValues.Unpack, even when its values contain separators and escape characters.
 */
using System.Collections.Generic;
using hosted_controls;
using Xunit;

namespace tortario.Tests
{
    public class EventValuesTests
    {
        [Fact]
        public void Unpack_ReadsPackedValues_ValueHoldingTheSeparator()
        {
            string packed = EventValues.Pack(new Dictionary<string, string>
            {
                { "binding_name", "mesh_path" },
                { "filter", "*.obj|*.stl" },
                { "message_text", "a\",\"b\": {c}\\" },
            });

            Dictionary<string, string> values = EventValues.Unpack(packed);

            // A count of exactly three shows that no value was split into extra entries.
            Assert.Equal(3, values.Count);
            Assert.Equal("mesh_path", values["binding_name"]);
            Assert.Equal("*.obj|*.stl", values["filter"]);
            // Quotes, a comma, a colon, braces and a final backslash all survive the round trip.
            Assert.Equal("a\",\"b\": {c}\\", values["message_text"]);
        }
    }
}
