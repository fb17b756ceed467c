/*
 * Tells the shell which flyout entries to show, deriving each visibility except settings from
 * whether the model root's active user is logged in.
 */
using System.ComponentModel;
using NORTENIX.MultilingualResources;

namespace NORTENIX.ViewModel.RootShell
{
    /// <summary>
    /// Which flyout entries show: the rider's pages when logged in, the login page when not.
    /// </summary>
    public class AppShellViewModel : INotifyPropertyChanged
    {
        public AppShellViewModel()
        {
            // An empty property name tells bindings that all properties changed, so any change on
            // the user refreshes every visibility at once.
            App.ModelRoot.ActiveUser.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static bool IsLoggedIn => App.ModelRoot.ActiveUser.IsLoggedIn;

        public bool IsFindBikePageVisible => IsLoggedIn;
        public bool IsMyBikesPageVisible => IsLoggedIn;
        public bool IsAccountPageVisible => IsLoggedIn;
        public bool IsLoginPageVisible => !IsLoggedIn;
        public bool IsSettingsPageVisible => true;
        public string TabbedPageIngoTitle => AppResources.MarkingAbout;
    }
}
