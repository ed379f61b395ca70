/*
 * Turns a request's RequestStatus into a RotateTransform so that only the running item's icon
 * spins. Every other status gets a fixed transform with no rotation. Both transforms pivot about
 * the point (10,10) in the element's own coordinates. Each call returns a new transform, so a
 * fresh binding update restarts any spin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Installer.InstallerUtil;


namespace Installer.DataBinding
{
    /// <summary>
    /// enum request status to show RotateTransform effect for running item only.
    /// </summary>
    [ValueConversion(typeof(RequestStatus), typeof(RotateTransform))]
    public class RotateTransformConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// convert value to RotateTransform
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rotation = new RotateTransform(0, 10, 10);

            // Running is the only status that animates; Canceling, which shares the running icon,
            // stays still.
            if ((RequestStatus)value == RequestStatus.Running)
            {
                // The base angle of 180 is replaced by the animated value as soon as the animation
                // below begins.
                rotation = new RotateTransform(180, 10, 10);
                // Worked example: the angle goes from 0 to 360 in one second and repeats forever,
                // which is one full turn per second.
                var animation = new DoubleAnimation
                             {
                                 From = 0,
                                 To = 360,
                                 Duration = TimeSpan.FromSeconds(1),
                                 RepeatBehavior = RepeatBehavior.Forever
                             };
                // The animation stays attached to this transform for as long as the binding keeps
                // it.
                rotation.BeginAnimation(RotateTransform.AngleProperty, animation);
            }
                       
            return rotation;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

}
