/*
 * Turns a numeric value into true when it is at least 1 and false otherwise, and a parameter of
 * "!" inverts the result.
 */
using System;
using FAT.Application.MarkupExtensions;

namespace FAT.Application.Converters
{
    public class IntToBoolConverter : ConverterMarkupExtension<IntToBoolConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var revert = parameter != null && parameter.ToString() == "!";
            // For example, 0.5 gives false, and 1.0 or 3.0 give true before the "!" inversion is
            // applied.
            if ((double)value >= 1)
            {
                return !revert;
            }
            return revert;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
