using Serilog;
using NORTENIX.View.Map;
using NORTENIX.ViewModel.Map;
using Xamarin.Forms;

namespace NORTENIX
{
    /// <summary>
    /// Provides helper methods that can be invoked via <see cref="Services.IBackdoorService"/>.
    /// </summary>
    public static class BackdoorMethodHelpers
    {
        /// <summary>
        /// Invokes the <see cref="MapPageViewModel.OnStationClicked"/> method on the current <see cref="MapPage"/>.
        /// </summary>
        public static void DoTapPage(string stationId)
        {
            Log.Information($"Request via backdoor to tap station {stationId}.");

            var currentPage = GetCurrentPage();

            // The cast fails both when the current page is not a MapPage and when its binding
            // context is not a MapPageViewModel, so both cases end the tap here.
            if (!((currentPage as MapPage)?.BindingContext is MapPageViewModel mapPageVm))
            {
                // Logging the detected page type shows which page was showing when the tap was
                // rejected.
                Log.Error($"Request via backdoor to tap station {stationId} aborted because current page is not of expected type {nameof(MapPage)}. Type detected is {currentPage?.GetType().Name}.");
                return;
            }

            Log.Information("Invoking member to tap.");

            // The station id is passed on unchanged, so the view model handles the tap as if the
            // user had tapped that station.
            mapPageVm?.OnStationClicked(stationId);
        }

        /// <summary>
        /// This method is defined to make the call to get the current page testable in <see cref="BackdoorMethodHelperTests"/>.
        /// See https://stackoverflow.com/questions/30703565/accessing-tab-pages-in-xamarin-forms-from-unit-testing-medium
        /// for an alternative way to access private fields and methods from the unit test.
        /// </summary>
        /// <returns>The current page.</returns>
        private static Page GetCurrentPage() => Shell.Current.CurrentPage;
    }
}
