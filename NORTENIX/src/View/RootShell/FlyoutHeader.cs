using Xamarin.Forms;

namespace NORTENIX.View.RootShell
{
    /// <summary>
    /// The head of the flyout menu: the app's name.
    /// </summary>
    public class FlyoutHeader : ContentView
    {
        public FlyoutHeader()
        {
            Content = new Label { Text = Xamarin.Essentials.AppInfo.Name, FontAttributes = FontAttributes.Bold, Margin = new Thickness(20) };
        }
    }
}
