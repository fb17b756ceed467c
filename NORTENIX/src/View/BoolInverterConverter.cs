/*
 * Negates bound booleans in both binding directions, so one converter serves two-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NORTENIX.View
{
    /// <summary>
    /// Implements <see cref="IValueConverter"/>.
    /// </summary>
    public class BoolInverterConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool value, including null, becomes false rather than throwing; for example,
            // true yields false.
            return value is bool b ? !b : false;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Mirrors Convert, so inverting twice restores the original bool.
            return value is bool b ? !b : false;
        }
    }
}
