/*
 * Binding converter that yields true when the account permission flags include any of the three
 * backend-settings flags, so developer-only settings can be shown.
 */
using System;
using System.Globalization;
using NORTENIX.Model.User;
using Account = NORTENIX.Model.User.Account;
using Xamarin.Forms;

namespace NORTENIX.View.Settings
{
    // Additional backend developer settings
    public class BackendPermissionsToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value fails this unboxing cast.
            var permissions = (Account.Permissions) value;

            // One flag is enough, e.g. flags holding only ManagePolling give true.
            return (permissions.HasFlag(Account.Permissions.PickCopriServer) ||
                    permissions.HasFlag(Account.Permissions.ManagePolling) ||
                    permissions.HasFlag(Account.Permissions.ManageCopriCacheExpiration));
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
