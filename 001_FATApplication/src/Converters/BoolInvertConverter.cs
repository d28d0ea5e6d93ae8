/*
 * Negates a boolean in both binding directions, and a null input is read as false and so becomes
 * true.
 */
using System;
using FAT.Application.MarkupExtensions;

namespace FAT.Application.Converters
{
    public class BoolInvertConverter : ConverterMarkupExtension<BoolInvertConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The nullable cast accepts null, but unboxing any non-bool value throws
            // InvalidCastException.
            var previousValue = ((bool?)value) ?? false;
            if (previousValue)
            {
                return false;
            }
            return true;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack repeats Convert because negation is its own inverse.
            var previousValue = ((bool?)value) ?? false;
            if (previousValue)
            {
                return false;
            }
            return true;
        }
    }
}
