// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), which NuGet does not serve here: the text view behind the
// editor's text box, which asks its background renderers to draw behind the visible lines.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer
    {
        Background
    }

    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>
    /// A document line shown in the view (no folding, so one document line each).
    /// </summary>
    public class VisualLine
    {
        internal VisualLine(DocumentLine line)
        {
            FirstDocumentLine = line;
            LastDocumentLine = line;
        }

        public DocumentLine FirstDocumentLine { get; private set; }

        public DocumentLine LastDocumentLine { get; private set; }
    }

    /// <summary>
    /// Lies under the editor's text box, at the same place and size, so the text box's character
    /// rectangles are view coordinates here too.
    /// </summary>
    public class TextView : FrameworkElement
    {
        private readonly TextBox textBox;
        private readonly TextDocument document;
        private readonly ObservableCollection<IBackgroundRenderer> backgroundRenderers = new ObservableCollection<IBackgroundRenderer>();
        private ReadOnlyCollection<VisualLine> visualLines = new List<VisualLine>().AsReadOnly();
        private bool visualLinesValid;

        internal TextView(TextBox textBox, TextDocument document)
        {
            this.textBox = textBox;
            this.document = document;
            backgroundRenderers.CollectionChanged += (sender, e) => InvalidateVisual();
        }

        public IList<IBackgroundRenderer> BackgroundRenderers
        {
            get { return backgroundRenderers; }
        }

        public bool VisualLinesValid
        {
            get { return visualLinesValid; }
        }

        public ReadOnlyCollection<VisualLine> VisualLines
        {
            get { return visualLines; }
        }

        internal TextBox TextBox
        {
            get { return textBox; }
        }

        public void InvalidateLayer(KnownLayer knownLayer)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            BuildVisualLines();
            foreach (IBackgroundRenderer renderer in backgroundRenderers)
            {
                if (renderer.Layer == KnownLayer.Background)
                {
                    renderer.Draw(this, drawingContext);
                }
            }
        }

        /// <summary>
        /// The text box does not wrap, so its line indices are the document's line numbers less one.
        /// Lines the text box has not laid out are left out.
        /// </summary>
        private void BuildVisualLines()
        {
            List<VisualLine> lines = new List<VisualLine>();
            int first = textBox.GetFirstVisibleLineIndex();
            int last = textBox.GetLastVisibleLineIndex();
            visualLinesValid = first >= 0 && last >= first;
            for (int index = Math.Max(first, 0); visualLinesValid && index <= last && index < document.LineCount; index++)
            {
                DocumentLine line = document.GetLineByNumber(index + 1);
                if (!textBox.GetRectFromCharacterIndex(line.Offset).IsEmpty)
                {
                    lines.Add(new VisualLine(line));
                }
            }
            visualLines = lines.AsReadOnly();
        }
    }

    public sealed class BackgroundGeometryBuilder
    {
        private readonly List<Rect> rects = new List<Rect>();

        public bool AlignToWholePixels { get; set; }

        public double BorderThickness { get; set; }

        public double CornerRadius { get; set; }

        /// <summary>
        /// Adds the rectangle of the segment's text on each visible line it covers.
        /// </summary>
        public void AddSegment(TextView textView, ISegment segment)
        {
            foreach (VisualLine line in textView.VisualLines)
            {
                DocumentLine documentLine = line.FirstDocumentLine;
                int start = Math.Max(segment.Offset, documentLine.Offset);
                int end = Math.Min(segment.EndOffset, documentLine.EndOffset);
                if (start < end)
                {
                    foreach (Rect rect in GetRectsFromVisualSegment(textView, line, start - documentLine.Offset, end - documentLine.Offset))
                    {
                        if (!rect.IsEmpty)
                        {
                            rects.Add(rect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null when no rectangle was added.
        /// </summary>
        public Geometry CreateGeometry()
        {
            if (rects.Count == 0)
            {
                return null;
            }
            GeometryGroup group = new GeometryGroup();
            foreach (Rect rect in rects)
            {
                Rect shape = rect;
                if (AlignToWholePixels)
                {
                    // Whole-pixel edges, moved by half the border so the pen lines fall on pixels.
                    double half = BorderThickness / 2;
                    shape = new Rect(Math.Round(rect.Left) + half, Math.Round(rect.Top) + half,
                        Math.Max(0, Math.Round(rect.Width) - BorderThickness), Math.Max(0, Math.Round(rect.Height) - BorderThickness));
                }
                group.Children.Add(new RectangleGeometry(shape, CornerRadius, CornerRadius));
            }
            return group;
        }

        /// <summary>
        /// The rectangle from column startVC to column endVC of the line (both limited to the line), in
        /// view coordinates; an empty line gives a zero-width rectangle of the line's height.
        /// </summary>
        public static IEnumerable<Rect> GetRectsFromVisualSegment(TextView textView, VisualLine line, int startVC, int endVC)
        {
            DocumentLine documentLine = line.FirstDocumentLine;
            int lineLength = documentLine.EndOffset - documentLine.Offset;
            int start = documentLine.Offset + Math.Max(0, Math.Min(startVC, lineLength));
            int end = documentLine.Offset + Math.Max(0, Math.Min(endVC, lineLength));
            Rect first = textView.TextBox.GetRectFromCharacterIndex(start);
            if (end > start)
            {
                Rect last = textView.TextBox.GetRectFromCharacterIndex(end - 1, true);
                if (!last.IsEmpty && last.Right > first.Left)
                {
                    first = new Rect(first.Left, first.Top, last.Right - first.Left, first.Height);
                }
            }
            return new Rect[] { first };
        }
    }
}
