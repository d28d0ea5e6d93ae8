/*
 * Maps a boolean to opacity 1.0 or a dimmed 0.4 for one-way bindings, and a parameter of "!" swaps
 * which case is dimmed.
 */
using System;
using System.Windows;
using FAT.Application.MarkupExtensions;

namespace FAT.Application.Converters
{
    public class BoolToSemiOpacityConverter : ConverterMarkupExtension<BoolToSemiOpacityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool revert = parameter != null && parameter.ToString() == "!";

            // Null is read as false, so without "!" it gives 0.4 and with "!" it gives 1.0.
            if (((bool?)value) ?? false)
            {
                return revert ? 0.4 : 1.0;
            }
            return revert ? 1.0 : 0.4;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
