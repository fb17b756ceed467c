/*
 * Shows the bikes at one station as a BikesViewModel whose fetch queries all bikes and stations
 * and keeps those whose station matches this station's id. It adds the page texts: the station
 * title and id, a hint when no bikes are listed, and a login hint for riders who are not logged
 * in. The two hint commands navigate through the view service. Collection changes re-raise the
 * empty-list flag so that its hint tracks the polled list.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.Services.CopriApi;
using NORTENIX.Model.Station;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.Services.Permissions;
using NORTENIX.Settings;
using NORTENIX.View;
using NORTENIX.ViewModel.Bikes;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.BikesAtStation
{
    /// <summary>
    /// The bikes at the selected station: the free ones and the rider's own.
    /// </summary>
    public class BikesAtStationPageViewModel : BikesViewModel
    {
        private readonly IStation m_oStation;

        public BikesAtStationPageViewModel(User activeUser, ILocationPermission permissionsService, IBluetoothLE bluetoothService, string devicePlatform, IStation selectedStation, Func<bool> getIsConnected, Func<bool, IConnector> getConnector, IGeolocation locationServices, ILocksService bikeListServices, PollingParameters polling, Action<string> externalBrowserOpenUrl, Action<SendOrPostCallback, object> mainThreadPost, ISmartDevice smartDevice, IViewService viewService)
            : base(activeUser, permissionsService, bluetoothService, devicePlatform, getIsConnected, getConnector, locationServices, bikeListServices, polling, mainThreadPost, smartDevice, viewService, externalBrowserOpenUrl)
        {
            // With no station given, a NullStation stands in, so Title, StationDetailText and the
            // fetch filter can read Id without a null check.
            m_oStation = selectedStation ?? new NullStation();
            // IsNoBikesAtStationVisible is derived from Count, so it is re-announced on every add
            // or remove that Update makes.
            CollectionChanged += (sender, e) => OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNoBikesAtStationVisible)));
        }

        public string Title => ViewModelHelper.GetStationName(m_oStation);
        public string StationDetailText => string.Format(AppResources.MarkingBikesAtStationStationId, m_oStation.Id);
        public bool IsNoBikesAtStationVisible => Count == 0;
        public string NoBikesAtStationText => "An dieser Station stehen gerade keine Räder.";

        public string ContactSupportHintText => AppResources.MarkingContactSupport;
        /// <summary>
        /// A new Command is created on each read; the route string is handed to
        /// ViewService.ShowPage as is.
        /// </summary>
        public ICommand ContactSupportClickedCommand => new Command(async () => await ViewService.ShowPage("//ContactPage"));

        /// <summary>
        /// Only a rider who is logged in can reserve.
        /// </summary>
        public bool IsLoginRequiredHintVisible => !ActiveUser.IsLoggedIn;
        public string LoginRequiredHintText => AppResources.MarkingLoginRequiredToRerserve;
        public ICommand LoginRequiredHintClickedCommand => new Command(async () => await ViewService.ShowPage("//LoginPage"));

        protected override string LoadingText => AppResources.ActivityTextBikesAtStationGetBikes;

        protected override async Task<Result<BikeCollection>> GetBikesAsync(IConnector connector)
        {
            var result = await connector.Query.GetBikesAndStationsAsync();
            // Only the bikes are filtered; GeneralData and Exception of the full query are passed
            // on unchanged, so a failed query still surfaces in StatusInfoText.
            return new Result<BikeCollection>(result.Response.Bikes.GetAtStation(m_oStation.Id), result.GeneralData, result.Exception);
        }
    }
}
