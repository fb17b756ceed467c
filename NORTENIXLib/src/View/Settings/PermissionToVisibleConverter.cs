/*
 * Binding converter that yields true when the bound permission flags contain VisibleFlag, a
 * bindable property so XAML can set or bind it separately for each use.
 */
using System;
using System.Globalization;
using NORTENIX.Model.User;
using Account = NORTENIX.Model.User.Account;
using Xamarin.Forms;

namespace NORTENIX.View.Settings
{
    public class PermissionToVisibleConverter : BindableObject, IValueConverter
    {
        public Account.Permissions VisibleFlag
        {
            get => (Account.Permissions) GetValue(VisibleFlagProperty);
            set => SetValue(VisibleFlagProperty, value);
        }


        /// <summary>
        /// Created without a default value, so VisibleFlag starts as the enum's zero value.
        /// </summary>
        public static readonly BindableProperty VisibleFlagProperty = BindableProperty.Create(nameof(VisibleFlag),
            typeof(Account.Permissions), typeof(PermissionToVisibleConverter));


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var permissions = (Account.Permissions) value;

            // HasFlag needs every bit of VisibleFlag set, and a zero VisibleFlag matches any
            // value.
            return permissions.HasFlag(VisibleFlag);
        }

        /// <summary>
        /// Ignores its arguments and returns None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Account.Permissions.None;
        }
    }
}
