/*
 * Builds a search entry for one documentation page: it copies the page key, reads its Markdown
 * file, strips formatting with Markdig, and stores the description, a blank line, then that plain
 * text.
 */
using Markdig;
using System.IO;

namespace tortario.common
{
    public class DocumentationIndexEntry
    {
        public string Key { get; set; }
        public string FullText { get; set; }

        public DocumentationFile Document { get; set; }

        public static DocumentationIndexEntry CreateFromDocument(DocumentationFile document)
        {
            DocumentationIndexEntry entry = new DocumentationIndexEntry()
            {
                Key = document.Key,
                Document = document
            };

            string markdown = File.ReadAllText(document.Path);
            string plainText = Markdown.ToPlainText(markdown);

            // A null Description concatenates as empty, leaving the text to start with two
            // newlines.
            string fullText = document.Description;
            fullText += "\n\n" + plainText;

            entry.FullText = fullText;

            return entry;
        }
    }
}
