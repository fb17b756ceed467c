using System;
using System.Globalization;
using Xamarin.Forms;

namespace NORTENIX.View
{
    /// <summary>
    /// Shows an element only when its text is not empty.
    /// </summary>
    public class StringNotNullOrEmptyToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
