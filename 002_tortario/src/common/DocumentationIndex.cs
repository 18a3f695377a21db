using System.Collections.Generic;

namespace tortario.common
{
    /// <summary>
    /// Search entries built from the documentation pages, one per page.
    /// </summary>
    public class DocumentationIndex
    {
        public List<DocumentationIndexEntry> Entries { get; }

        public DocumentationIndex()
        {
            Entries = new List<DocumentationIndexEntry>();
        }

        /// <summary>
        /// Replaces the entries; reads every page, so a missing page file throws.
        /// </summary>
        public void Load(List<DocumentationFile> documents)
        {
            Entries.Clear();
            foreach (DocumentationFile document in documents)
            {
                Entries.Add(DocumentationIndexEntry.CreateFromDocument(document));
            }
        }
    }
}
