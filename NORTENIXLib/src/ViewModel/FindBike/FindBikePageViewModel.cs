/*
 * Lets the rider type a bike number, loads bikes and stations through the app's connector, and
 * makes that bike's station the app's selected station before opening the bikes-at-station page.
 * The typed text and the running state both feed IsSelectBikeEnabled. Each change to either raises
 * that property and refreshes the command's can-execute, so the button follows. An unknown bike or
 * any failure ends in an alert instead of navigation.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.Model;
using NORTENIX.MultilingualResources;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.FindBike
{
    /// <summary>
    /// Finds a bike by its number and opens the bikes at its station.
    /// </summary>
    public class FindBikePageViewModel : INotifyPropertyChanged
    {
        private string bikeIdUserInput = string.Empty;
        private bool isRunning;

        public event PropertyChangedEventHandler PropertyChanged;

        private NortenixApp NortenixApp { get; }
        private IViewService ViewService { get; }

        public FindBikePageViewModel(NortenixApp nortenixApp, IViewService viewService)
        {
            // A missing dependency throws ArgumentException rather than ArgumentNullException.
            NortenixApp = nortenixApp ?? throw new ArgumentException("Can not instantiate find bike page view model- object. No nortenix app object available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate find bike page view model- object. No view available.");
            // The can-execute reads IsSelectBikeEnabled, so it only updates when
            // OnSelectBikeEnabledChanged calls ChangeCanExecute.
            OnSelectBikeRequest = new Command(async () => await SelectBike(), () => IsSelectBikeEnabled);
        }

        public string BikeIdUserInput
        {
            get => bikeIdUserInput;
            set
            {
                // Null is stored as empty, so the Trim calls below never meet null.
                bikeIdUserInput = value ?? string.Empty;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BikeIdUserInput)));
                OnSelectBikeEnabledChanged();
            }
        }

        public bool IsRunning
        {
            get => isRunning;
            private set
            {
                isRunning = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                OnSelectBikeEnabledChanged();
            }
        }

        /// <summary>
        /// Whitespace alone counts as empty: "  " trims to length 0 and the button stays off.
        /// </summary>
        public bool IsSelectBikeEnabled => !IsRunning && BikeIdUserInput.Trim().Length > 0;

        public ICommand OnSelectBikeRequest { get; }

        /// <summary>
        /// Both steps are needed: the first updates bindings to the property, the second the
        /// command's button.
        /// </summary>
        private void OnSelectBikeEnabledChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectBikeEnabled)));
            ((Command)OnSelectBikeRequest).ChangeCanExecute();
        }

        /// <summary>
        /// Looks the bike up among the bikes shown; its station becomes the selected one.
        /// </summary>
        private async Task SelectBike()
        {
            // Trimmed once, so the lookup, the log and the alert all use the same id.
            var bikeId = BikeIdUserInput.Trim();
            try
            {
                // Disables the command, so a second tap cannot start another lookup while this one
                // awaits.
                IsRunning = true;
                var result = await NortenixApp.GetConnector(NortenixApp.GetIsConnected()).Query.GetBikesAndStationsAsync();
                var bike = result.Response.Bikes.GetById(bikeId);
                // With no matching bike, bike?.StationId passes null; any missing station is
                // handled below as not found.
                var station = result.Response.StationsAll.GetById(bike?.StationId);
                if (station == null)
                {
                    Log.ForContext<FindBikePageViewModel>().Information("Bike {BikeId} not found. {Exception}", bikeId, result.Exception);
                    // Reset before awaiting the alert, so the button is enabled again while the
                    // alert is shown.
                    IsRunning = false;
                    await ViewService.DisplayAlert(AppResources.MessageErrorSelectBikeTitle, string.Format(AppResources.MessageErrorSelectBikeNoBikeFound, bikeId), AppResources.MessageAnswerOk);
                    return;
                }

                // Set before the push, so the station is in place when the bikes-at-station page
                // opens.
                NortenixApp.SelectedStation = station;
                IsRunning = false;
                await ViewService.PushAsync(ViewTypes.BikesAtStation);
            }
            catch (Exception e)
            {
                // Covers failures of both the query and the push; the exception message goes to
                // the rider unchanged.
                Log.ForContext<FindBikePageViewModel>().Error("Finding bike {BikeId} failed. {Exception}", bikeId, e);
                IsRunning = false;
                await ViewService.DisplayAlert(AppResources.MessageErrorSelectBikeTitle, e.Message, AppResources.MessageAnswerOk);
            }
        }
    }
}
