/*
 * Maps one template parameter's three snake_case JSON members to strings. Each starts as "", so a
 * member absent from the JSON stays empty text instead of null.
 */
using Newtonsoft.Json;

namespace tortario.common
{
    public class TemplateFileParameter
    {
        [JsonProperty("parameter_type")]
        public string ParameterType { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("parameter_value")]
        public string ParameterValue { get; set; }

        public TemplateFileParameter()
        {
            ParameterType = "";
            DisplayName = "";
            ParameterValue = "";
        }
    }
}
