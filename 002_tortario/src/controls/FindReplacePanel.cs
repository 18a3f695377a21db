/*
 * Provides a find-and-replace bar for an AvalonEdit editor. The search box text and the case,
 * whole-word and regex flags are compiled into a Regex and wrapped in a search strategy. Every
 * match in the document is stored in a background renderer that highlights it. Editor must be set
 * before any search, because setting it creates that renderer and registers it with the editor's
 * text view. Find next, find previous and replace walk the stored match list relative to the caret
 * and select matches through one shared routine that moves the caret and raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Search;
using ICSharpCode.AvalonEdit.Document;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.IO;

namespace tortario.controls {
    public partial class FindReplacePanel : UserControl {

        public delegate void CloseClickedHandler(object sender, EventArgs e);
        public delegate void SelectionChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Height given to the replace row when replace mode is on; RefreshReplaceMode sets the row
        /// to zero height to hide it.
        /// </summary>
        double DEFAULT_PANEL_HEIGHT = 64;

        bool replaceMode;
        /// <summary>
        /// Search flags read by UpdateSearch; LoadDefaults sets all three to false.
        /// </summary>
        bool matchCase;
        bool wholeWords;
        bool useRegex;
        /// <summary>
        /// Text copied from the search box on each key release; it stays unassigned until the first
        /// RefreshSearch.
        /// </summary>
        string searchPattern;
        BitmapImage collapseImage;
        BitmapImage expandImage;
        SolidColorBrush highlightBackgroundBrush;

        TextEditor editor;
        TextArea textArea;
        /// <summary>
        /// Rebuilt by each UpdateSearch whose pattern compiles; an invalid pattern leaves the
        /// previous strategy in place.
        /// </summary>
        ISearchStrategy strategy;
        /// <summary>
        /// Holds the current match list that FindNext, FindPrevious, Replace and ReplaceAll
        /// navigate, and draws the highlights.
        /// </summary>
        SearchResultBackgroundRenderer renderer;

        public bool ReplaceMode
        {
            get { return replaceMode; }
            set { SetReplaceMode(value); }
        }

        public TextEditor Editor
        {
            get { return this.editor; }
            set { SetEditor(value); }
        }

        public FindReplacePanel() {
            // InitializeComponent must run first, because LoadDefaults ends in RefreshReplaceMode,
            // which touches the named image and panel controls.
            InitializeComponent();
            LoadDefaults();
        }

        void LoadDefaults() {
            matchCase = false;
            wholeWords = false;
            useRegex = false;

            // defaults
            highlightBackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CD4FF"));


            // Icons are loaded as absolute file URIs from an images folder beside the
            // application's base directory.
            string dirPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"images");
            string collapseImagePath = System.IO.Path.Combine(dirPath, @"ic_indeterminate_check_box_white_18dp.png");
            string expandImagePath = System.IO.Path.Combine(dirPath, @"ic_add_box_white_18dp.png");

            collapseImage = new BitmapImage(new Uri(collapseImagePath));
            expandImage = new BitmapImage(new Uri(expandImagePath));

            replaceMode = false;
            RefreshReplaceMode();
        }

        void SetEditor(TextEditor value) {
            this.editor = value;
            this.textArea = this.editor.TextArea;

            // The renderer is attached to the editor's text view so highlights draw behind the
            // text; btnClose_Click removes it again.
            this.renderer = new SearchResultBackgroundRenderer();
            this.renderer.MarkerBrush = this.highlightBackgroundBrush;
            this.textArea.TextView.BackgroundRenderers.Add(this.renderer);
        }

        public event CloseClickedHandler CloseClicked;

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // The guard lets Close work even when no editor was ever assigned.
            if (this.textArea != null && this.renderer != null) {
                textArea.TextView.BackgroundRenderers.Remove(this.renderer);
            }
            this.RaiseCloseClicked();
        }

        private void RaiseCloseClicked() {
            if (CloseClicked != null)
                CloseClicked(this, new EventArgs());
        }

        public event SelectionChangedHandler SelectionChanged;

        private void RaiseSelectionChanged() {
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }

        private void btnFindPrevious_Click(object sender, RoutedEventArgs e) {
            this.FindPrevious();
        }

        private void btnFindNext_Click(object sender, RoutedEventArgs e) {
            this.FindNext();
        }

        void SetReplaceMode(bool value) {
            this.replaceMode = value;
            this.RefreshReplaceMode();
        }

        private void ToggleReplaceMode() {
            this.replaceMode = !this.replaceMode;
            this.RefreshReplaceMode();
        }

        void RefreshReplaceMode() {
            if (this.replaceMode) {
                this.imageExpandCollapse.Source = this.collapseImage;
                this.replacePanel.Height = this.DEFAULT_PANEL_HEIGHT;
            } else {
                this.imageExpandCollapse.Source = this.expandImage;
                this.replacePanel.Height = 0;
            }
        }

        /// <summary>
        /// Builds a case-insensitive regex unless matchCase is set, and escapes the pattern when
        /// useRegex is off, so "a.b" becomes the literal pattern "a\.b". A pattern that fails to
        /// compile throws ArgumentException; the highlights are then cleared and repainted, and no
        /// search runs.
        /// </summary>
        void UpdateSearch() {
            RegexOptions options = RegexOptions.None;
            if (!this.matchCase) {
                options |= RegexOptions.IgnoreCase;
            }
            Regex regex;
            try {
                regex = new Regex(this.useRegex ? searchPattern : Regex.Escape(searchPattern), options);
            } catch (ArgumentException) {
                this.renderer.CurrentResults.Clear();
                textArea.TextView.InvalidateLayer(KnownLayer.Background);
                return;
            }
            strategy = new RegexSearchStrategy(regex, wholeWords);

            DoSearch(true);
        }

        void DoSearch(bool changeSelection) {
            // Results are rebuilt from scratch on every call, so stale matches never linger after
            // an edit or a pattern change.
            this.renderer.CurrentResults.Clear();

            if (!string.IsNullOrEmpty(searchPattern)) {
                // The caret offset is captured before the selection is cleared; the first match
                // starting at or after it is the one that gets selected. Clearing changeSelection
                // after that makes sure only one match is selected per search.
                int offset = this.textArea.Caret.Offset;
                if (changeSelection) {
                    this.textArea.ClearSelection();
                }

                foreach (LocalSearchResult result in strategy.FindAll(textArea.Document, 0, textArea.Document.TextLength)) {
                    if (changeSelection) {
                        if (result.StartOffset >= offset) {
                            SelectResult(result);
                            changeSelection = false;
                        }
                    }
                    this.renderer.CurrentResults.Add(result);
                }
            }
            // Invalidating the background layer makes the renderer redraw; this also runs for an
            // empty pattern, which erases all highlights.
            textArea.TextView.InvalidateLayer(KnownLayer.Background);
        }

        void FindNext() {
            // The + 1 skips the match the caret already sits on, since SelectResult puts the caret
            // at a match's start. For example, with matches at 5 and 12 and the caret at 5, the
            // search starts from 6 and finds 12; from 12 nothing follows, so it wraps to the first
            // match at 5.
            LocalSearchResult result = this.renderer.CurrentResults.FindFirstSegmentWithStartAfter(textArea.Caret.Offset + 1);
            if (result == null) {
                result = this.renderer.CurrentResults.FirstSegment;
            }
            if (result != null) {
                this.SelectResult(result);
            }
        }

        void FindPrevious() {
            // Finds the first match starting at or after the caret and steps back one. With
            // matches at 5 and 12 and the caret at 12, this gives 5. When no match lies before
            // that point, or none lies at or after the caret, it falls back to the last match,
            // which wraps the search backwards.
            LocalSearchResult result = this.renderer.CurrentResults.FindFirstSegmentWithStartAfter(textArea.Caret.Offset);
            if (result != null) {
                result = renderer.CurrentResults.GetPreviousSegment(result);
            }

            if (result == null) {
                result = this.renderer.CurrentResults.LastSegment;
            }
            if (result != null) {
                this.SelectResult(result);
            }
        }

        void SelectResult(LocalSearchResult result) {
            this.textArea.Caret.Offset = result.StartOffset;
            // The caret is placed at the match start, not the end; FindNext, FindPrevious and
            // Replace all depend on that position to work out the next match.
            this.textArea.Selection = Selection.Create(textArea, result.StartOffset, result.EndOffset);
            this.textArea.Caret.BringCaretToView();
            this.textArea.Caret.Show();
            this.RaiseSelectionChanged();
        }

        public void Show() {
            this.searchTextBox.Focus();
        }

        void RefreshSearch() {
            this.searchPattern = this.searchTextBox.Text;
            UpdateSearch();
        }

        private void searchTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            // Every key release re-reads the box and reruns the search. After a Return press,
            // KeyDown has already moved to the next match, and this rerun reselects that same
            // match because the caret sits at its start.
            this.RefreshSearch();
        }

        private void searchTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                this.FindNext();
            }
        }

        void Replace() {
            string replaceText = replaceTextBox.Text;
            // A null Text is treated as an empty replacement, which deletes the match.
            replaceText = replaceText == null ? "" : replaceText;

            // Replacement only happens while some match starts at or after the caret. The first
            // such match is selected and replaced with the literal text, then the search reruns and
            // selects the next match from the caret.
            LocalSearchResult result = this.renderer.CurrentResults.FindFirstSegmentWithStartAfter(textArea.Caret.Offset);
            if (result != null) {
                this.SelectResult(result);
                this.textArea.Selection.ReplaceSelectionWithText(replaceText);
                DoSearch(true);
            }
        }

        void ReplaceAll() {
            string replaceText = replaceTextBox.Text;
            replaceText = replaceText == null ? "" : replaceText;

            // The search is rerun first so the match list reflects the current document and
            // pattern before any edits begin.
            UpdateSearch();

            int currentOffset = 0;
            int replaceExtraOffset = 0;

            // The stored offsets are not updated as the text changes, so each match is shifted by
            // replaceExtraOffset, the summed length change of the earlier replacements. Replacing
            // two-character matches at 0 and 10 with three characters gives an extra offset of 1,
            // so the second match is selected at 11 to 13.
            LocalSearchResult result = this.renderer.CurrentResults.FindFirstSegmentWithStartAfter(currentOffset);
            while (result != null) {
                int extraOffset = replaceText.Length - result.Length;
                // Searching from StartOffset + 1 moves past the match just handled to the next one
                // in the original list.
                currentOffset = result.StartOffset + 1;

                var shiftedResult = new LocalSearchResult();
                shiftedResult.StartOffset = result.StartOffset + replaceExtraOffset;
                shiftedResult.EndOffset = result.EndOffset + replaceExtraOffset;
                shiftedResult.Length = result.Length;
                shiftedResult.Data = result.Data;

                this.SelectResult(shiftedResult);
                this.textArea.Selection.ReplaceSelectionWithText(replaceText);
                replaceExtraOffset = replaceExtraOffset + extraOffset;
                result = this.renderer.CurrentResults.FindFirstSegmentWithStartAfter(currentOffset);
            }
            // Highlights are cleared because the stored offsets no longer match the edited text;
            // the next key release in the search box rebuilds them.
            this.renderer.CurrentResults.Clear();
        }

        private void btnExpandCollapse_Click(object sender, RoutedEventArgs e) {
            this.ToggleReplaceMode();
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e) {
            this.Replace();
        }

        private void btnReplaceAll_Click(object sender, RoutedEventArgs e) {
            this.ReplaceAll();
        }

        class SearchResultBackgroundRenderer : IBackgroundRenderer {
            Brush markerBrush;
            Pen markerPen;
            /// <summary>
            /// Segments stay sorted by offset, which gives the start-based and neighbour lookups
            /// that the find and replace methods use.
            /// </summary>
            TextSegmentCollection<LocalSearchResult> currentResults = new TextSegmentCollection<LocalSearchResult>();

            public SearchResultBackgroundRenderer() {
                this.markerBrush = Brushes.LightGreen;
                this.markerPen = new Pen(this.markerBrush, 1);
            }

            public TextSegmentCollection<LocalSearchResult> CurrentResults
            {
                get { return this.currentResults; }
            }

            public Brush MarkerBrush
            {
                set
                {
                    this.markerBrush = value;
                    // The pen is rebuilt so the 1-pixel border takes the same colour as the fill.
                    this.markerPen = new Pen(this.markerBrush, 1);
                }

                get
                {
                    return this.markerBrush;
                }
            }

            public KnownLayer Layer
            {
                get
                {
                    return KnownLayer.Background;
                }
            }

            public void Draw(TextView textView, DrawingContext drawingContext) {
                if (textView == null)
                    throw new ArgumentNullException("textView");
                if (drawingContext == null)
                    throw new ArgumentNullException("drawingContext");
                if (this.currentResults == null || !textView.VisualLinesValid)
                    return;
                var visualLines = textView.VisualLines;
                if (visualLines.Count == 0)
                    return;
                // Only matches overlapping the document range from the first visible line's start
                // to the last visible line's end are drawn, which keeps drawing cost tied to the
                // viewport.
                int viewStart = visualLines.First().FirstDocumentLine.Offset;
                int viewEnd = visualLines.Last().LastDocumentLine.EndOffset;
                foreach (var result in currentResults.FindOverlappingSegments(viewStart, viewEnd - viewStart)) {
                    var geoBuilder = new BackgroundGeometryBuilder();
                    geoBuilder.AlignToWholePixels = true;
                    // Each match gets its own geometry with 3-pixel rounded corners, whole-pixel
                    // alignment and a border as thick as the pen.
                    geoBuilder.BorderThickness = markerPen != null ? markerPen.Thickness : 0;
                    geoBuilder.CornerRadius = 3;
                    geoBuilder.AddSegment(textView, result);
                    Geometry geometry = geoBuilder.CreateGeometry();
                    if (geometry != null) {
                        drawingContext.DrawGeometry(markerBrush, markerPen, geometry);
                    }
                }
            }
        }

        class RegexSearchStrategy : ISearchStrategy {
            readonly Regex searchPattern;
            readonly bool matchWholeWords;

            public RegexSearchStrategy(Regex searchPattern, bool matchWholeWords) {
                if (searchPattern == null)
                    throw new ArgumentNullException("searchPattern");
                this.searchPattern = searchPattern;
                this.matchWholeWords = matchWholeWords;
            }

            public IEnumerable<ISearchResult> FindAll(ITextSource document, int offset, int length) {
                int endOffset = offset + length;

                // The regex always runs over the whole document text. Matches are then kept only
                // if they lie entirely within offset to offset + length; when whole-word matching
                // is on, both ends must also fall on word borders.
                foreach (Match regexMatch in searchPattern.Matches(document.Text)) {
                    var end = regexMatch.Length + regexMatch.Index;
                    if (offset <= regexMatch.Index && endOffset >= end) {

                        if (!matchWholeWords || (IsWordBorder(document, regexMatch.Index) && IsWordBorder(document, end))) {

                            yield return new LocalSearchResult {
                                StartOffset = regexMatch.Index,
                                Length = regexMatch.Length,
                                Data = regexMatch
                            };

                        }

                    }
                }
            }

            static bool IsWordBorder(ITextSource document, int offset) {
                // Asks for the next word-border caret position starting just before offset; it
                // equals offset only when offset is itself a word border.
                return TextUtilities.GetNextCaretPosition(document, offset - 1, LogicalDirection.Forward, CaretPositioningMode.WordBorder) == offset;
            }

            public ISearchResult FindNext(ITextSource document, int offset, int length) {
                return FindAll(document, offset, length).FirstOrDefault();
            }

            public bool Equals(ISearchStrategy other) {
                var regexStrategy = other as RegexSearchStrategy;
                // Two strategies count as equal when their pattern text, options and direction
                // match.
                return regexStrategy != null
                    && regexStrategy.searchPattern.ToString() == searchPattern.ToString()
                    && regexStrategy.searchPattern.Options == searchPattern.Options
                    && regexStrategy.searchPattern.RightToLeft == searchPattern.RightToLeft;
            }

        }

        class LocalSearchResult : TextSegment, ISearchResult {
            public Match Data { get; set; }

            public string ReplaceWith(string replacement) {
                // Match.Result expands substitutions such as $1 in the replacement against this
                // match's groups.
                return Data.Result(replacement);
            }
        }
    }
}
