using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace FAT.Application.MarkupExtensions
{
    /// <summary>
    /// Markup extension which enables invoking converters in XAML.
    /// </summary>
    /// <typeparam name="T">Specific type of converter.</typeparam>
    public abstract class ConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        /// <summary>
        /// One converter instance per closed generic type is cached in a static field and shared by
        /// every use of the extension in XAML.
        /// </summary>
        private static T converter;

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the value of the target property for this markup extension.
        /// </summary>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The read is copied to a local first; if two threads race here, at worst two
            // instances are made and one of them is kept.
            var currentConverter = converter;

            if (currentConverter == null)
            {
                currentConverter = new T();
                converter = currentConverter;
            }

            return currentConverter;
        }
    }
}
