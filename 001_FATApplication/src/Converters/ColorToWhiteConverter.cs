/*
 * Passes a white SolidColorBrush through unchanged and replaces a brush of any other colour with a
 * new black brush, and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using FAT.Application.MarkupExtensions;

namespace FAT.Application.Converters
{
    public class ColorToWhiteConverter : ConverterMarkupExtension<ColorToWhiteConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws for any value that is not a SolidColorBrush, and a null value throws
            // when Color is read.
            if (((SolidColorBrush)value).Color == Colors.White)
            {
                return value;
            }
            return new SolidColorBrush(Colors.Black);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
