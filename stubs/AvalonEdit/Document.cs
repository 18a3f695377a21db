// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), which NuGet does not serve here: the document, segment
// and search types the program uses (FindReplacePanel, LineHighlightRenderer), and nothing more.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Documents;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ITextSource
    {
        string Text { get; }
    }

    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>
    /// A piece of text by offsets: EndOffset is always StartOffset + Length.
    /// </summary>
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public int EndOffset
        {
            get { return StartOffset + Length; }
            set { Length = value - StartOffset; }
        }

        int ISegment.Offset
        {
            get { return StartOffset; }
        }
    }

    /// <summary>
    /// Keeps the segments it is given ordered by StartOffset. It is not attached to a document: offsets
    /// stay as they were when the text changes.
    /// </summary>
    public class TextSegmentCollection<T> where T : TextSegment
    {
        private readonly List<T> segments = new List<T>();

        public T FirstSegment
        {
            get { return segments.Count > 0 ? segments[0] : null; }
        }

        public T LastSegment
        {
            get { return segments.Count > 0 ? segments[segments.Count - 1] : null; }
        }

        public void Add(T item)
        {
            int index = segments.Count;
            while (index > 0 && segments[index - 1].StartOffset > item.StartOffset)
            {
                index--;
            }
            segments.Insert(index, item);
        }

        public void Clear()
        {
            segments.Clear();
        }

        public T FindFirstSegmentWithStartAfter(int startOffset)
        {
            foreach (T segment in segments)
            {
                if (segment.StartOffset >= startOffset)
                {
                    return segment;
                }
            }
            return null;
        }

        public T GetPreviousSegment(T segment)
        {
            int index = segments.IndexOf(segment);
            return index > 0 ? segments[index - 1] : null;
        }

        /// <summary>
        /// Segments touching the range count as overlapping.
        /// </summary>
        public ReadOnlyCollection<T> FindOverlappingSegments(int offset, int length)
        {
            List<T> found = new List<T>();
            foreach (T segment in segments)
            {
                if (segment.StartOffset <= offset + length && segment.EndOffset >= offset)
                {
                    found.Add(segment);
                }
            }
            return found.AsReadOnly();
        }
    }

    /// <summary>
    /// One line of a document; EndOffset is where its line break starts.
    /// </summary>
    public class DocumentLine
    {
        internal DocumentLine(int lineNumber, int offset, int endOffset)
        {
            LineNumber = lineNumber;
            Offset = offset;
            EndOffset = endOffset;
        }

        public int LineNumber { get; private set; }

        public int Offset { get; private set; }

        public int EndOffset { get; private set; }
    }

    /// <summary>
    /// The text of an editor, split into lines at \r\n, \n and \r.
    /// </summary>
    public class TextDocument : ITextSource
    {
        private string text = "";
        private List<DocumentLine> lines;

        public TextDocument()
        {
            SplitLines();
        }

        public string Text
        {
            get { return text; }
            set
            {
                string newText = value ?? "";
                if (newText != text)
                {
                    text = newText;
                    SplitLines();
                    if (TextChanged != null)
                    {
                        TextChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public int TextLength
        {
            get { return text.Length; }
        }

        internal int LineCount
        {
            get { return lines.Count; }
        }

        internal event EventHandler TextChanged;

        /// <summary>
        /// Line numbers start at 1.
        /// </summary>
        internal DocumentLine GetLineByNumber(int number)
        {
            return lines[number - 1];
        }

        private void SplitLines()
        {
            lines = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    lines.Add(new DocumentLine(lines.Count + 1, start, i));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    start = i + 1;
                }
            }
            lines.Add(new DocumentLine(lines.Count + 1, start, text.Length));
        }
    }

    public enum CaretPositioningMode
    {
        WordBorder
    }

    public static class TextUtilities
    {
        private enum CharacterClass { IdentifierPart, Whitespace, LineTerminator, Other }

        /// <summary>
        /// The next position from offset in the direction where the characters on either side are of
        /// different classes; the text's ends count when the character beside them is not whitespace.
        /// -1 when there is none.
        /// </summary>
        public static int GetNextCaretPosition(ITextSource textSource, int offset, LogicalDirection direction, CaretPositioningMode mode)
        {
            string text = textSource.Text;
            int step = direction == LogicalDirection.Forward ? 1 : -1;
            for (int position = offset + step; position >= 0 && position <= text.Length; position += step)
            {
                if (text.Length == 0)
                {
                    return -1;
                }
                if (position == 0)
                {
                    if (!char.IsWhiteSpace(text[0]))
                    {
                        return position;
                    }
                }
                else if (position == text.Length)
                {
                    if (!char.IsWhiteSpace(text[text.Length - 1]))
                    {
                        return position;
                    }
                }
                else if (GetCharacterClass(text[position - 1]) != GetCharacterClass(text[position]))
                {
                    return position;
                }
            }
            return -1;
        }

        private static CharacterClass GetCharacterClass(char c)
        {
            if (c == '\r' || c == '\n')
            {
                return CharacterClass.LineTerminator;
            }
            if (char.IsWhiteSpace(c))
            {
                return CharacterClass.Whitespace;
            }
            if (char.IsLetterOrDigit(c) || c == '_')
            {
                return CharacterClass.IdentifierPart;
            }
            return CharacterClass.Other;
        }
    }
}

namespace ICSharpCode.AvalonEdit.Search
{
    using ICSharpCode.AvalonEdit.Document;

    public interface ISearchResult : ISegment
    {
        string ReplaceWith(string replacement);
    }

    public interface ISearchStrategy : IEquatable<ISearchStrategy>
    {
        IEnumerable<ISearchResult> FindAll(ITextSource document, int offset, int length);

        ISearchResult FindNext(ITextSource document, int offset, int length);
    }
}
