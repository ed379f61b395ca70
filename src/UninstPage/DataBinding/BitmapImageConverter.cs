/*
 * Maps a request's RequestStatus to the status icon shown for it in a data binding. Each call
 * builds a new BitmapImage from a relative path under Images. Several statuses share a picture,
 * and Pending gets no image at all. The mapping runs only from status to image.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Installer.InstallerUtil;

namespace Installer.DataBinding
{
    /// <summary>
    /// enum request status to icon image
    /// </summary>
    [ValueConversion(typeof(RequestStatus), typeof(ImageSource))]
    public class BitmapImageConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// convert value to ImageSource
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs a boxed RequestStatus: a null value throws NullReferenceException and
            // any other type throws InvalidCastException.
            switch ((RequestStatus)value)
            {
                case RequestStatus.Canceled:
                    // Canceled and Failed both use fail.png, so the icon alone cannot tell them
                    // apart.
                    return new BitmapImage(new Uri(@"Images/fail.png", UriKind.Relative));

                case RequestStatus.Canceling:
                    // A request that is still being canceled keeps the running icon until it
                    // reaches a final status.
                    return new BitmapImage(new Uri(@"Images/Running.png", UriKind.Relative));

                case RequestStatus.Completed:
                    return new BitmapImage(new Uri(@"Images/Success.png", UriKind.Relative));

                case RequestStatus.Failed:
                    return new BitmapImage(new Uri(@"Images/fail.png", UriKind.Relative));

                case RequestStatus.Warning:
                    return new BitmapImage(new Uri(@"Images/Warning.png", UriKind.Relative));
                
                case RequestStatus.Pending:
                    // Returning null leaves the image empty, so a request that has not started
                    // shows no icon.
                    return null;

                case RequestStatus.Running:
                    return new BitmapImage(new Uri(@"Images/Running.png", UriKind.Relative));

                case RequestStatus.Skip:
                    return new BitmapImage(new Uri(@"Images/Skip.png", UriKind.Relative));

                default:
                    // An unrecognized status is logged and then leaves the switch to reach the
                    // return after it.
                    GlobalLog.Log(this, GlobalLog.LogLevel.Error, "New Status enum member not recognized: " + value);
                    break;
            }
            return new BitmapImage(new Uri(@"", UriKind.Relative));
        }

        /// <summary>
        /// Only source-to-target bindings are supported, because converting an image back to a
        /// status throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

}
