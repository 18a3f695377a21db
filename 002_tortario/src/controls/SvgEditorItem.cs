/*
 * Base editor item with a key, a name and a protected item type that subclasses set; all start
 * empty or Unknown.
 */
namespace tortario.controls
{
    public class SvgEditorItem
    {
        protected SvgEditorItemType itemType;

        public string Key { get; set; }
        public string Name { get; set; }

        public SvgEditorItem()
        {
            this.Key = "";
            this.Name = "";
            this.itemType = SvgEditorItemType.Unknown;
        }
    }
}
