/*
 * Holds the example items read from a JSON "items" array. It can also return the script items as
 * the template list shown in the templates window.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace tortario.common
{
    /*
     * Purpose: For storing information about examples that may be opened within the application.
     */
    public class ModelList : JsonFile
    {
        [JsonProperty("items")]
        public List<ModelListItem> Items { get; set; }

        /// <summary>
        /// Returns a new list of the Script items in their original order, so changing it leaves
        /// Items untouched.
        /// </summary>
        public List<ModelListItem> GetScriptTemplateItems()
        {
            List<ModelListItem> returnVal = new List<ModelListItem>();
            var scriptItems = from s in Items
                              where s.MeshType == MeshSourceType.Script
                              select s;

            returnVal.AddRange(scriptItems);
            return returnVal;
        }

        /// <summary>
        /// The string enum converter lets mesh_type be given as text; FromReader deserializes with
        /// default settings and no such converter.
        /// </summary>
        public static ModelList FromContent(string contentString)
        {
            ModelList returnVal = JsonConvert.DeserializeObject<ModelList>(contentString,
                new JsonSerializerSettings
                {
                    Converters = {
                        new Newtonsoft.Json.Converters.StringEnumConverter { CamelCaseText = true },
                    }
                });

            return returnVal;
        }
        public static ModelList FromReader(TextReader reader)
        {
            return (ModelList)JsonConvert.DeserializeObject(reader.ReadToEnd(), typeof(ModelList));
        }
    }
}
