/*
 * Converts a boolean to Visible or Collapsed, with a parameter of "!" inverting the mapping, and
 * converts a Visibility back to a boolean.
 */
using System;
using System.Windows;
using FAT.Application.MarkupExtensions;

namespace FAT.Application.Converters
{
    public class BoolToVisibilityConverter2 : ConverterMarkupExtension<BoolToVisibilityConverter2>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool revert = parameter != null && parameter.ToString() == "!";

            // Unlike the opacity converters, this one treats null as true, so an unset source
            // shows the element unless "!" is given.
            if (((bool?)value) ?? true)
            {
                return revert ? Visibility.Collapsed : Visibility.Visible;
            }
            return revert ? Visibility.Visible : Visibility.Collapsed;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack ignores the "!" parameter: Visible maps to true, and Hidden, Collapsed
            // or null map to false.
            if (value != null)
            {
                return ((Visibility)value) == Visibility.Visible;
            }
            return false;
        }
    }
}
