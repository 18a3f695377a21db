/*
 * Draws a horizontal or vertical measuring ruler on a canvas, with major, medium and small ticks,
 * numeric labels at major ticks, and named marker lines. Refresh is the entry point.
 * CalculateRulerValues derives the ruler length, the tick heights and the unit value at the
 * ruler's start from the current size and orientation, and then Redraw replaces the tick elements
 * and re-places the markers. UpdateWidth, UpdateHeight and SmallTickCount only store values, so a
 * Refresh must follow them before the drawing changes. GetUnitValue, GetUnitDelta and GetSizeValue
 * convert between canvas positions and ruler units using the values from the last Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for RulerPanel.xaml
    /// </summary>
    public partial class RulerPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so an unset Orientation reads as the enum default,
        /// Horizontal; LoadDefaults also sets it explicitly.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(RulerPanel));

        /// <summary>
        /// Pixels between major ticks and the units each major tick adds; with the defaults, one
        /// unit spans 20 pixels.
        /// </summary>
        private const double DEFAULT_SIZE_PER_TICK = 200.0;
        private const double DEFAULT_UNITS_PER_TICK = 10.0;

        private bool markersVisible;

        private int smallTickCount;

        private double rulerLength;
        private double rulerHeight;
        private double sizePerTick;
        private double sizePerSmallTick;

        /// <summary>
        /// Number of major and small tick intervals that fit in the ruler length, possibly
        /// fractional.
        /// </summary>
        private double tickAmount;
        private double smallTickAmount;

        private double tickHeight;
        private double smallTickHeight;
        private double mediumTickHeight;
        private double markerHeight;

        private double unitsPerTick;
        private double sizePerUnit;
        private double unitStart;

        private double zoomScale;

        private SolidColorBrush tickBrush;
        private SolidColorBrush backgroundBrush;
        private SolidColorBrush markerBrush;

        /// <summary>
        /// Tick lines and labels from the last Redraw, kept so ClearTicks can take them off the
        /// canvas; marker lines are tracked separately and survive a redraw.
        /// </summary>
        private List<UIElement> tickElements;

        /// <summary>
        /// Maps each marker name to its last stored position along the ruler, and to the line that
        /// draws it.
        /// </summary>
        private Dictionary<string, double> markers;
        private Dictionary<string, UIElement> markerElements;

        public RulerPanel()
        {
            InitializeComponent();

            LoadDefaults();
        }

        public bool MarkersVisible
        {
            get { return markersVisible; }
            set { SetMarkersVisible(value); }
        }

        public int SmallTickCount
        {
            get { return smallTickCount; }
            set { SetSmallTickCount(value); }
        }

        public double SizePerSmallTick
        {
            get
            {
                return sizePerSmallTick;
            }
        }

        public double SizePerTick
        {
            get
            {
                return sizePerTick;
            }
        }

        public double SmallTickAmount
        {
            get { return smallTickAmount; }
        }

        public double SizePerUnit
        {
            get { return sizePerUnit; }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetOrientation(value); }
        }

        private void LoadDefaults()
        {
            markersVisible = true;

            // Must be set before SetSmallTickCount, which divides sizePerTick by the count.
            sizePerTick = DEFAULT_SIZE_PER_TICK;
            unitsPerTick = DEFAULT_UNITS_PER_TICK;

            markers = new Dictionary<string, double>();
            markerElements = new Dictionary<string, UIElement>();

            tickElements = new List<UIElement>();

            tickBrush = Brushes.Gray;
            zoomScale = 1.0;

            backgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
            markerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC3545"));
            tickBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5B5B5B"));

            canvasRuler.Background = backgroundBrush;

            SetSmallTickCount(10);
            SetOrientation(Orientation.Horizontal);
        }

        public void SetMarkersVisible(bool value)
        {
            markersVisible = value;

            foreach (string markerName in markerElements.Keys)
            {
                markerElements[markerName].Visibility = markersVisible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public void Refresh()
        {
            CalculateRulerValues();
            Redraw();
        }

        private void SetOrientation(Orientation value)
        {
            SetValue(OrientationProperty, value);
        }

        private void SetSmallTickCount(int value)
        {
            // Takes effect on the next Refresh; the default 200 pixels per tick split 10 ways
            // gives a small tick every 20 pixels.
            smallTickCount = value;
            sizePerSmallTick = sizePerTick / smallTickCount;
        }

        private void CalculateRulerValues()
        {
            // Vertical rulers measure along Height and use a negative unitsPerTick, so labels fall
            // as the position grows downward.
            if (Orientation == Orientation.Horizontal)
            {
                rulerLength = Width;
                rulerHeight = Height;
                unitsPerTick = DEFAULT_UNITS_PER_TICK;
            }
            else
            {
                rulerLength = Height;
                rulerHeight = Width;
                unitsPerTick = -1.0 * DEFAULT_UNITS_PER_TICK;
            }

            tickHeight = rulerHeight * 0.75;
            smallTickHeight = rulerHeight * 0.25;
            mediumTickHeight = rulerHeight * 0.5;
            markerHeight = rulerHeight;

            // For a 1000-pixel ruler this gives 5 major intervals, 50 small ticks, and 200 / 10 =
            // 20 pixels per unit (-20 when vertical).
            tickAmount = rulerLength / sizePerTick;
            smallTickAmount = tickAmount * smallTickCount;

            sizePerUnit = sizePerTick / unitsPerTick;
            
            if(Orientation == Orientation.Horizontal)
            {
                // Puts unitStart about half the visible span below zero, rounded down to whole
                // major ticks. With ActualWidth 1000: 1000 / 20 / 10 = 5, integer-halved to 2, so
                // unitStart is -20 and the label at 400 pixels reads 0.
                int halfTick = (int)(ActualWidth / Math.Abs(sizePerUnit) / DEFAULT_UNITS_PER_TICK) / 2;
                unitStart = halfTick * -1.0 * DEFAULT_UNITS_PER_TICK;
            }
            else
            {
                int halfTick = (int)(ActualHeight / Math.Abs(sizePerUnit) / DEFAULT_UNITS_PER_TICK) / 2;
                // Vertical rulers start at the positive value instead, for example 20, and count
                // down toward 0 near the middle.
                unitStart = halfTick * DEFAULT_UNITS_PER_TICK;
            }
        }

        private void Redraw()
        {
            // Removes the previous ticks and labels first; without this step, each Refresh would
            // stack new lines on top of the old ones.
            ClearTicks();

            // Truncation drops a partial last interval; for 1000 pixels, 50 small ticks are drawn
            // at 0, 20, up to 980.
            int smallTickTotal = (int)smallTickAmount;
            for (int i = 0; i < smallTickTotal; i++)
            {
                double sizePosition = sizePerSmallTick * i;

                // With 10 small ticks per major tick, i = 0, 10, 20 are major and labelled, and i
                // = 5, 15, 25 are medium; the rest are small.
                bool majorTick = (i % smallTickCount) == 0;
                bool mediumTick = (i % (smallTickCount / 2)) == 0;

                if (majorTick == true)
                {
                    UIElement tickElement = DrawTick(sizePosition, tickHeight, tickBrush);
                    tickElements.Add(tickElement);

                    DrawTickText(sizePosition);
                }
                else if (mediumTick == true)
                {
                    UIElement tickElement = DrawTick(sizePosition, mediumTickHeight, tickBrush);
                    tickElements.Add(tickElement);
                }
                else
                {
                    UIElement tickElement = DrawTick(sizePosition, smallTickHeight, tickBrush);
                    tickElements.Add(tickElement);
                }
            }
            // Re-applies stored marker positions after the new layout; the keys are copied first
            // because the loop body writes into markers.
            foreach(string markerName in markers.Keys.ToList())
            {
                UpdateMarkerPosition(markerName, markers[markerName]);
            }
        }

        public void UpdateMarkerPosition(string markerName, double sizePosition)
        {
            // The first call for a name only registers the marker and draws its line at 0,
            // ignoring sizePosition; later calls store the position and apply it.
            if (markers.ContainsKey(markerName))
            {
                markers[markerName] = sizePosition;
                MoveMarker(markerName, sizePosition);
            }
            else
            {
                markers.Add(markerName, 0.0);
                // The line's own geometry sits at 0, so MoveMarker places it purely through
                // Canvas.Left or Canvas.Top.
                UIElement markerElement = DrawTick(0.0, markerHeight, markerBrush);
                markerElements.Add(markerName, markerElement);
            }
        }

        private void MoveMarker(string markerName, double sizePosition)
        {
            if (markerElements.ContainsKey(markerName))
            {
                UIElement markerElement = markerElements[markerName];

                // The position goes on the axis that runs along the ruler; the other axis stays at
                // 0.
                if(Orientation == Orientation.Horizontal)
                {
                    markerElement.SetValue(Canvas.LeftProperty, sizePosition);
                    markerElement.SetValue(Canvas.TopProperty, 0.0);
                }
                else
                {
                    markerElement.SetValue(Canvas.LeftProperty, 0.0);
                    markerElement.SetValue(Canvas.TopProperty, sizePosition);
                }
            }
        }

        private void ClearTicks()
        {
            foreach (UIElement tick in tickElements)
            {
                canvasRuler.Children.Remove(tick);
            }
            tickElements.Clear();
        }

        public double GetUnitValue(double sizePosition)
        {
            // Inverse of GetSizeValue: with unitStart -20, position 400 gives -20 + 2 * 10 = 0.
            double startScalar = sizePosition / sizePerTick;
            double unitValue = unitStart + (startScalar * unitsPerTick);

            return unitValue;
        }

        public double GetUnitDelta(double delta)
        {
            // Converts a pixel distance without the start offset; 40 pixels gives 2 units on a
            // horizontal ruler and -2 on a vertical one.
            return delta / sizePerTick * unitsPerTick;
        }

        public double GetSizeValue(double unitPosition)
        {
            // Equals (unitPosition - unitStart) * sizePerUnit; unit 0, with unitStart -20 and 20
            // pixels per unit, gives 400.
            return (unitPosition * sizePerUnit) - (unitStart * sizePerUnit);
        }

        public void UpdateWidth(double value)
        {
            // Sets the size that the next CalculateRulerValues reads as ruler length or thickness;
            // nothing is redrawn here.
            Width = value;
            canvasRuler.Width = value;
        }

        public void UpdateHeight(double value)
        {
            Height = value;
            canvasRuler.Height = value;
        }

        public void UpdateZoomScaleX(double value)
        {
            // The scale transform is always applied, but zoomScale only records the factor along
            // the ruler's own axis.
            transformZoom.ScaleX = value;

            if(Orientation == Orientation.Horizontal)
            {
                this.zoomScale = value;
            }
        }

        public void UpdateZoomScaleY(double value)
        {
            transformZoom.ScaleY = value;

            if (Orientation == Orientation.Vertical)
            {
                this.zoomScale = value;
            }
        }

        private UIElement DrawTick(double sizePosition, double tickLineSize, SolidColorBrush brush)
        {
            // The line starts at the ruler edge and runs tickLineSize across it; it is added to
            // the canvas here and returned so the caller can track it for removal.
            if (Orientation == Orientation.Horizontal)
            {
                double x1 = sizePosition;
                Line tickLine = new Line();
                tickLine.X1 = x1;
                tickLine.Y1 = 0.0;
                tickLine.X2 = x1;
                tickLine.Y2 = tickLineSize;
                tickLine.Stroke = brush;
                tickLine.StrokeThickness = 1.0;
                canvasRuler.Children.Add(tickLine);

                return tickLine;
            }
            else
            {
                double y1 = sizePosition;
                Line tickLine = new Line();
                tickLine.X1 = 0.0;
                tickLine.Y1 = y1;
                tickLine.X2 = tickLineSize;
                tickLine.Y2 = y1;
                tickLine.Stroke = brush;
                tickLine.StrokeThickness = 1.0;
                canvasRuler.Children.Add(tickLine);

                return tickLine;
            }
        }

        private void DrawTickText(double sizePosition)
        {
            // Uses the same mapping as GetUnitValue, so the labels agree with the conversions done
            // by callers.
            double startScalar = sizePosition / sizePerTick;
            double unitValue = unitStart + (startScalar * unitsPerTick);

            double xMargin = 4.0;
            double yMargin = 2.0;

            if (Orientation == Orientation.Horizontal)
            {
                double x1 = sizePosition;

                TextBlock tickTextBlock = new TextBlock();
                tickTextBlock.Text = unitValue.ToString();
                // Horizontal labels sit 4 pixels right of the tick and 2 pixels below the end of
                // the small ticks.
                tickTextBlock.SetValue(Canvas.LeftProperty, x1 + xMargin);
                tickTextBlock.SetValue(Canvas.TopProperty, smallTickHeight + yMargin);

                tickElements.Add(tickTextBlock);

                canvasRuler.Children.Add(tickTextBlock);
            }
            else
            {
                double y1 = sizePosition;

                TextBlock tickTextBlock = new TextBlock();
                tickTextBlock.Text = unitValue.ToString();
                tickTextBlock.SetValue(Canvas.LeftProperty, 0.0);
                tickTextBlock.SetValue(Canvas.TopProperty, y1);

                // Tracked with the tick lines so that ClearTicks removes the labels too.
                tickElements.Add(tickTextBlock);

                canvasRuler.Children.Add(tickTextBlock);
            }
        }
    }
}
