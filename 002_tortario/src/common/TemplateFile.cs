/*
 * Maps a JSON object's "parameters" array to a list of TemplateFileParameter, which starts empty
 * rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace tortario.common
{
    public class TemplateFile : JsonFile
    {
        [JsonProperty("parameters")]
        public List<TemplateFileParameter> Parameters { get; set; }

        public TemplateFile()
        {
            Parameters = new List<TemplateFileParameter>();
        }
    }
}
