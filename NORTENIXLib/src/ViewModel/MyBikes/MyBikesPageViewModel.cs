/*
 * Lists the bikes the rider has reserved or booked. It uses the loading and update logic of
 * BikesViewModel with a query for occupied bikes only, and adds an empty-list text whose
 * visibility follows the number of bikes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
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

namespace NORTENIX.ViewModel.MyBikes
{
    /// <summary>
    /// The bikes the rider has reserved or booked.
    /// </summary>
    public class MyBikesPageViewModel : BikesViewModel
    {
        public MyBikesPageViewModel(User activeUser, ILocationPermission permissionsService, IBluetoothLE bluetoothService, string devicePlatform, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, IEnumerable<IStation> stations, PollingParameters polling, Action<SendOrPostCallback, object> postAction, ISmartDevice smartDevice, IViewService viewService, Action<string> openUrlInExternalBrowser)
            : base(activeUser, permissionsService, bluetoothService, devicePlatform, isConnectedDelegate, connectorFactory, geolocation, lockService, polling, postAction, smartDevice, viewService, openUrlInExternalBrowser)
        {
            // Each change of the bike collection announces IsNoBikesOccupiedVisible, so the empty
            // text shows and hides with the list.
            CollectionChanged += (sender, e) => OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNoBikesOccupiedVisible)));
        }

        public bool IsNoBikesOccupiedVisible => Count == 0;
        public string NoBikesOccupiedText => "Keine Räder reserviert oder gemietet.";

        protected override string LoadingText => AppResources.ActivityTextMyBikesLoadingBikes;

        /// <summary>
        /// Asks for the rider's occupied bikes only, not all bikes.
        /// </summary>
        protected override Task<Result<BikeCollection>> GetBikesAsync(IConnector connector) => connector.Query.GetBikesOccupiedAsync();
    }
}
