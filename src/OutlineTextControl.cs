/*
 * Draws a string as letter shapes filled with one brush and outlined with another. Measuring and
 * drawing both build the same bold Arial FormattedText at the element's DPI, so the size that
 * layout reserves matches the shape OnRender draws.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace EMapCamCoverage
{
    /// <summary>
    /// Draws its text as an outline: the letter shapes filled with Fill and stroked with Stroke.
    /// </summary>
    public class OutlineTextControl : FrameworkElement
    {
        private string text = "";
        private double fontSize = 12;
        private Brush fill = Brushes.Black;
        private Brush stroke = Brushes.Black;

        public string Text
        {
            get { return text; }
            // Text and font size change the measured size, so layout runs again as well as the
            // drawing, while Fill and Stroke only redraw.
            set { text = value; InvalidateMeasure(); InvalidateVisual(); }
        }

        public double FontSize
        {
            get { return fontSize; }
            set { fontSize = value; InvalidateMeasure(); InvalidateVisual(); }
        }

        public Brush Fill
        {
            get { return fill; }
            set { fill = value; InvalidateVisual(); }
        }

        public Brush Stroke
        {
            get { return stroke; }
            set { stroke = value; InvalidateVisual(); }
        }

        public OutlineTextControl()
        {
        }

        private FormattedText getFormattedText()
        {
            // A null Text is formatted as empty, and this black brush never shows, since only the
            // geometry is drawn.
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                fontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            FormattedText formattedText = getFormattedText();
            return new Size(formattedText.Width, formattedText.Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Geometry outline = getFormattedText().BuildGeometry(new Point(0, 0));
            // The outline pen is one unit wide at any font size.
            drawingContext.DrawGeometry(fill, new Pen(stroke, 1), outline);
        }
    }
}
