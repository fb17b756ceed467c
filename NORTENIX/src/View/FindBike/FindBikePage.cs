/*
 * Builds in code a page with a numeric entry for a bike number, a button bound to the view model's
 * select command and a busy indicator. The view model is made from the model root and a view
 * service for this page, and serves as the binding context.
 */
using NORTENIX.MultilingualResources;
using NORTENIX.ViewModel.FindBike;
using Xamarin.Forms;

namespace NORTENIX.View.FindBike
{
    /// <summary>
    /// Finds a bike by its number and shows the bikes at its station.
    /// </summary>
    public class FindBikePage : ContentPage
    {
        public FindBikePage()
        {
            Title = AppResources.MarkingFindBike;
            BindingContext = new FindBikePageViewModel(App.ModelRoot, new PageViewService(this));

            // The AutomationId lets UI tests find this entry.
            var bikeId = new Entry { AutomationId = "BikeId", Placeholder = "Radnummer", Keyboard = Keyboard.Numeric };
            bikeId.SetBinding(Entry.TextProperty, nameof(FindBikePageViewModel.BikeIdUserInput));
            var select = new Button { Text = "Rad suchen" };
            select.SetBinding(Button.CommandProperty, nameof(FindBikePageViewModel.OnSelectBikeRequest));
            var running = new ActivityIndicator();
            running.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FindBikePageViewModel.IsRunning));
            Content = new StackLayout { Padding = 10, Children = { bikeId, select, running } };
        }
    }
}
