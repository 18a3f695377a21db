/*
 * Turns a JSON object into a tree of InspectItem nodes. FromJson walks the object's properties,
 * routing three reserved names to Key, Name and the child list, and storing every other non-null
 * property in Values as text. Children are built by calling FromJson again on each element, so the
 * tree is as deep as the JSON nesting.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace tortario.common
{
    public class InspectItem
    {
        #region Properties



        public string Key { get; set; }
        public string Name { get; set; }

        public Dictionary<string, string> Values { get; set; }
        public List<InspectItem> Items { get; set; }




        #endregion





        #region Instantiation


        public InspectItem()
        {
            Values = new Dictionary<string, string>();
            Items = new List<InspectItem>();
        }

        #endregion



        #region Parse


        /// <summary>
        /// Removes every "['" and "']" from a Json.NET token path, so a name written in bracket
        /// form such as ['a b'] becomes a b; null or empty input is returned unchanged.
        /// </summary>
        public static string ScrubName(string tokenName)
        {
            string scrubbedName = tokenName;
            if (!string.IsNullOrEmpty(scrubbedName))
            {
                scrubbedName = scrubbedName.Replace("['", "");
                scrubbedName = scrubbedName.Replace("']", "");
            }

            return scrubbedName;
        }



        /// <summary>
        /// JObject.Parse throws unless the text is a JSON object; Key and Name stay null when their
        /// properties are absent.
        /// </summary>
        public static InspectItem FromJson(string jsonText)
        {
            InspectItem item = new InspectItem();

            JObject objectToken = JObject.Parse(jsonText);
            foreach (JToken token in objectToken.Children())
            {
                string tokenValue = "";
                string tokenName = ScrubName(token.Path);

                if (token.Type == JTokenType.Property)
                {
                    JProperty foundProperty = (JProperty)token;
                    // Properties whose value is JSON null are skipped entirely, reserved or not.
                    if (foundProperty.Value.Type != JTokenType.Null)
                    {
                        tokenValue = foundProperty.Value.ToString();

                        if (tokenName == "inspect_item_key")
                        {
                            item.Key = tokenValue;
                        }
                        else if (tokenName == "inspect_item_name")
                        {
                            item.Name = tokenValue;
                        }
                        else if (tokenName == "inspect_item_children")
                        {
                            // The property's only child is its value, normally an array, and the
                            // inner loop visits its elements; each must be a JSON object for the
                            // recursive parse to succeed. For example, [{"inspect_item_name":
                            // "Leaf"}] adds one child named Leaf.
                            foreach (JToken childContainerToken in foundProperty.Children())
                            {
                                foreach (JToken childToken in childContainerToken.Children())
                                {
                                    InspectItem childItem = FromJson(childToken.ToString());
                                    item.Items.Add(childItem);
                                }
                            }
                        }
                        else
                        {
                            // If two names scrub to the same key, the first value is kept.
                            if (!item.Values.ContainsKey(tokenName))
                            {
                                item.Values.Add(tokenName, tokenValue);
                            }
                        }
                    }
                }
            }

            return item;
        }

        #endregion
    }
}
