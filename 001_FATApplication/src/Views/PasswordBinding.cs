using System.Windows;
using System.Windows.Controls;

namespace FAT.Application.Views
{
    /// <summary>
    /// Attached property that lets the wizards' credential steps bind a PasswordBox
    /// (PasswordBox.Password is not a dependency property): Value follows what is typed, and a
    /// value set from the binding (the view model clears it on load) goes into the box. The
    /// default is a marker no binding supplies, so the first bound value always hooks the box.
    /// </summary>
    public static class PasswordBinding
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(string), typeof(PasswordBinding),
            new FrameworkPropertyMetadata("\0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static string GetValue(DependencyObject obj)
        {
            return (string)obj.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            box.PasswordChanged -= OnPasswordChanged;
            if (box.Password != (string)e.NewValue) box.Password = (string)e.NewValue ?? string.Empty;
            box.PasswordChanged += OnPasswordChanged;
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            SetValue(box, box.Password);
        }
    }
}
