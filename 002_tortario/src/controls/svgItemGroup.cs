/*
 * Groups SvgItem objects under a name and key. The constructor starts with empty strings and an
 * empty list, so no property is null on a new group.
 */
using System.Collections.Generic;

namespace tortario.controls
{
    public class SvgItemGroup
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public List<SvgItem> Items { get; set; }

        public SvgItemGroup()
        {
            Name = "";
            Key = "";
            Items = new List<SvgItem>();
        }
    }
}
