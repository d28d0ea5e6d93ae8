/*
 * Builds an animated highlight brush for a progress bar from three bound values: a brush, a width
 * and a height. The result is a DrawingBrush holding one rectangle of the given width that starts
 * left of the target area. An endlessly repeating translate animation slides it across, with a
 * one-second pause between passes. Missing, mistyped or non-positive inputs yield null, and
 * conversion back returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FAT.Application.Converters
{
    public class ProgressBarHighlightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var type = typeof(double);
            if (values == null || values.Length != 3 || values[0] == null || values[1] == null || values[2] == null
                || !typeof(Brush).IsAssignableFrom(values[0].GetType()) || !type.IsAssignableFrom(values[1].GetType()) || !type.IsAssignableFrom(values[2].GetType()))
                return null;

            var brush = (Brush)values[0];
            var width = (double)values[1];
            var height = (double)values[2];

            if (width <= 0 || double.IsInfinity(width) || double.IsNaN(width)
                || height <= 0 || double.IsInfinity(height) || double.IsNaN(height))
                return null;

            var textureBrush = new DrawingBrush();
            var stripeWidth = width * 2;
            // For a width of 100, the brush covers x from -100 to 100, and the rectangle starts at
            // -100..0, just left of a 100-wide target; the 200-pixel shift carries it past x =
            // 100.
            textureBrush.Viewbox = textureBrush.Viewport = new Rect(-width, 0, stripeWidth, height);
            textureBrush.ViewboxUnits = textureBrush.ViewportUnits = BrushMappingMode.Absolute;
            textureBrush.TileMode = TileMode.None;
            textureBrush.Stretch = Stretch.None;

            var drawingGroup = new DrawingGroup();
            var context = drawingGroup.Open();
            context.DrawRectangle(brush, null, new Rect(-width, 0, width, height));

            // At 200 pixels per second, a width of 100 gives 200 pixels of travel over 1 second
            // plus 1 inactive second, a 2-second cycle. The single keyframe moves X from 0 to the
            // stripe width and then holds it.
            var animationTime = TimeSpan.FromSeconds(stripeWidth / 200); // 200 = [pixels/second]
            var inactiveTime = TimeSpan.FromSeconds(1);
            var animation = new DoubleAnimationUsingKeyFrames();
            animation.BeginTime = TimeSpan.Zero;
            animation.Duration = new Duration(animationTime + inactiveTime);
            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(stripeWidth, animationTime));
            var transform = new TranslateTransform();
            transform.BeginAnimation(TranslateTransform.XProperty, animation);
            textureBrush.Transform = transform;


            // Closing the context commits the rectangle to the drawing group before the group is
            // assigned to the brush.
            context.Close();
            textureBrush.Drawing = drawingGroup;

            return textureBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
