/*
 * Describes one openable entry: an example, template or opened source. It has JSON-mapped metadata
 * plus runtime-only keys and paths. Each new item gets fresh GUIDs for Key and InstanceKey.
 * Deserialization uses that constructor, so the generated Key stays unless the JSON supplies
 * "key". The item's mesh type also picks its display label.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace tortario.common
{
    /*
     * Purpose: For storing information about an option within the settings for modellist. ModelLists are comprised of a list of these items.
     */
    public class ModelListItem
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("is_library_item")]
        public bool IsLibraryItem { get; set; }

        [JsonProperty("is_template")]
        public bool IsTemplate { get; set; }

        [JsonProperty("mesh_type")]
        public MeshSourceType MeshType { get; set; }

        [JsonProperty("thumbnail_path")]
        public string ThumbnailPath { get; set; }

        [JsonProperty("is_default")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// The thumbnail shown for the item: the same value as ThumbnailPath.
        /// </summary>
        [JsonIgnore]
        public string ImagePath { get { return ThumbnailPath; } set { ThumbnailPath = value; } }

        /// <summary>
        /// WorkingPath, InstanceKey and LibraryKey have no JsonProperty attribute, so Newtonsoft
        /// reads and writes them under their property names. MainWindow marks a source as a library
        /// source when LibraryKey is non-empty.
        /// </summary>
        public string WorkingPath { get; set; }

        public string InstanceKey { get; set; }

        public string LibraryKey { get; set; }

        public ModelListItem()
        {
            Key = Guid.NewGuid().ToString();
            InstanceKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A GUID string has only hex digits and dashes, so a constructor-made Key never starts
        /// with this prefix. Only keys set later or read from JSON can be transient. A null Key
        /// throws NullReferenceException.
        /// </summary>
        public bool IsTransientItem()
        {
            return this.Key.StartsWith("TRANSIENT-");
        }

        public static ModelListItem FromContent(string contentString)
        {
            ModelListItem returnVal = JsonConvert.DeserializeObject<ModelListItem>(contentString,
                new JsonSerializerSettings
                {
                    Converters = {
                        new Newtonsoft.Json.Converters.StringEnumConverter { CamelCaseText = true },
                    }
                }
                );

            return returnVal;
        }

        public static List<ModelListItem> ListFromContent(string contentString)
        {
            List<ModelListItem> returnVal = JsonConvert.DeserializeObject<List<ModelListItem>>(contentString, 
                new JsonSerializerSettings
                {
                    Converters = {
                        new Newtonsoft.Json.Converters.StringEnumConverter { CamelCaseText = true },
                    }
                }
                );
            return returnVal;
        }

        public static ModelListItem ModelFromReader(TextReader reader)
        {
            return (ModelListItem)JsonConvert.DeserializeObject(reader.ReadToEnd(), typeof(ModelListItem));

        }

        /// <summary>
        /// The default label sits on the Model case, so any mesh type without its own case gets the
        /// Model label.
        /// </summary>
        public string SourceType
        {
            get
            {
                switch(MeshType)
                {
                    default:
                    case MeshSourceType.Model:
                        return Constants.Item_Label_Model;
                    case MeshSourceType.Script:
                        return Constants.Item_Label_Script;
                    case MeshSourceType.ProductSeries:
                        return Constants.Item_Label_Series;
                    case MeshSourceType.Workplane:
                        return Constants.Item_Label_Workplane;
                }
            }
        }

    }
}
