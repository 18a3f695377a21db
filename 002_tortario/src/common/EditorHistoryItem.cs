/*
 * Immutable holder for one editor state, kept as JSON text.
 */
namespace tortario.common
{
    public class EditorHistoryItem
    {
        private string jsonText;

        public string JsonText => jsonText;


        public EditorHistoryItem(string jsonText)
        {
            this.jsonText = jsonText;
        }
    }
}
