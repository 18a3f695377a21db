/*
 * Paints full-width background bands behind AvalonEdit text lines to mark errors, the current
 * debug line and breakpoints. Callers set DebugLineIndex and fill the two index sets with document
 * line numbers. The editor then calls Draw whenever it renders the background layer, and Draw
 * looks each visible line up in that state to pick one brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace tortario.controls
{
    public class LineHighlightRenderer : IBackgroundRenderer
    {
        private Pen pen;

        private SolidColorBrush activeBackground;
        private SolidColorBrush breakpointBackground;
        private SolidColorBrush errorBackground;

        /// <summary>
        /// Compared against AvalonEdit line numbers, which start at 1, so the initial -1 matches no
        /// line.
        /// </summary>
        public int DebugLineIndex { get; set; }
        public HashSet<int> BreakpointLineIndices { get; set; }
        public HashSet<int> ErrorLineIndices { get; set; }

        public LineHighlightRenderer()
        {
            DebugLineIndex = -1;
            BreakpointLineIndices = new HashSet<int>();
            ErrorLineIndices = new HashSet<int>();

            // Frozen brushes are immutable, so WPF can reuse them on every draw without tracking
            // changes.
            breakpointBackground = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xff));
            breakpointBackground.Freeze();

            errorBackground = new SolidColorBrush(Color.FromRgb(0xff, 0xdd, 0xdd));
            errorBackground.Freeze();

            activeBackground = new SolidColorBrush(Color.FromRgb(0xff, 0xdd, 0xdd));
            activeBackground.Freeze();

            SolidColorBrush borderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            borderBrush.Freeze();
            pen = new Pen(borderBrush, 0);
        }

        public KnownLayer Layer
        {
            get { return KnownLayer.Background; }
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            foreach (VisualLine line in textView.VisualLines)
            {
                // Only the top and height of the first rectangle for the line are used; the band
                // drawn below always spans x 0 to the view's full width.
                Rect bounds = BackgroundGeometryBuilder.GetRectsFromVisualSegment(textView, line, 0, 1000).First();
                int lineIndex = line.FirstDocumentLine.LineNumber;

                Brush background = null;
                // An error wins over the debug line, which wins over a breakpoint; a line in none
                // of them gets a null brush.
                if(ErrorLineIndices.Contains(lineIndex))
                {
                    background = errorBackground;
                }
                else if (DebugLineIndex == lineIndex)
                {
                    background = activeBackground;
                }
                else if(BreakpointLineIndices.Contains(lineIndex))
                {
                    background = breakpointBackground;
                }

                drawingContext.DrawRectangle(background, pen, new Rect(0, bounds.Top, textView.ActualWidth, bounds.Height));
            }
        }
    }
}
