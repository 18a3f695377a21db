/*
 * Binding converter that passes a FontFamily through unchanged unless one of its typefaces reports
 * itself as a symbol font. In that case, and for any value that is not a FontFamily, it yields
 * null. Each typeface is checked through its glyph typeface.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace tortario.controls
{
    public class PrintableFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FontFamily ff = value as FontFamily;

            if (ff != null)
            {
                foreach (Typeface tf in ff.GetTypefaces())
                {
                    GlyphTypeface g;

                    // Typefaces whose glyph data cannot be loaded are skipped rather than
                    // rejecting the whole family.
                    if (tf.TryGetGlyphTypeface(out g))
                    {
                        if (g.Symbol == true)
                        {
                            return null;
                        }
                    }
                }

                return ff;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
