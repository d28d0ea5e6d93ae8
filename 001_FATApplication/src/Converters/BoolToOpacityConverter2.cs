/*
 * Maps a boolean to full (1.0) or zero (0.0) opacity for one-way bindings, and a parameter of "!"
 * swaps the two results.
 */
using System;
using System.Windows;
using FAT.Application.MarkupExtensions;

namespace FAT.Application.Converters
{
    public class BoolToOpacityConverter2 : ConverterMarkupExtension<BoolToOpacityConverter2>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool revert = parameter != null && parameter.ToString() == "!";

            // Null counts as false, so without a parameter it yields 0.0 and with "!" it yields
            // 1.0.
            if (((bool?)value) ?? false)
            {
                return revert ? 0.0 : 1.0;
            }
            return revert ? 1.0 : 0.0;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
