/*
 * Keeps an observable list of bike view models in step with the backend while the page is shown. A
 * polling manager calls UpdateAsync periodically. UpdateAsync fetches the subclass's bikes through
 * a connector chosen by current connectivity. It then posts Update, which removes, refreshes or
 * adds entries by bike id. Each bike view model gets this list as IBikesViewModel and a lambda
 * returning the shared polling manager, so request handlers can pause polling and set IsIdle and
 * ActionText while a command runs. StatusInfoText derives the status line from ActionText, the
 * last update's exception and connectivity.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.Services.CopriApi;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.Services.Permissions;
using NORTENIX.Settings;
using NORTENIX.View;
using NORTENIX.ViewModel.Bikes.Bike;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Bikes
{
    /// <summary>
    /// A list of bikes that is kept up to date while it is shown, and stops updating while a
    /// request for one of its bikes runs.
    /// </summary>
    public abstract class BikesViewModel : ObservableCollection<BikeViewModelBase>, IBikesViewModel
    {
        private readonly ILocationPermission m_oPermissions;
        private readonly IBluetoothLE m_oBluetooth;
        private readonly string m_oDevicePlatform;
        private readonly Func<bool, IConnector> m_oConnectorFactory;
        private readonly IGeolocation m_oGeolocation;
        private readonly ILocksService m_oLockService;
        private readonly Action<SendOrPostCallback, object> m_oPostAction;
        private readonly ISmartDevice m_oSmartDevice;
        private readonly Action<string> m_oOpenUrlInExternalBrowser;
        private readonly IPollingUpdateTaskManager m_oPolling;
        /// <summary>
        /// Starts true so the list accepts input before any request runs.
        /// </summary>
        private bool isIdle = true;
        private bool isRunning;
        private string actionText = string.Empty;

        protected BikesViewModel(User activeUser, ILocationPermission permissionsService, IBluetoothLE bluetoothService, string devicePlatform, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, PollingParameters polling, Action<SendOrPostCallback, object> postAction, ISmartDevice smartDevice, IViewService viewService, Action<string> openUrlInExternalBrowser)
        {
            ActiveUser = activeUser;
            m_oPermissions = permissionsService;
            m_oBluetooth = bluetoothService;
            m_oDevicePlatform = devicePlatform;
            IsConnectedDelegate = isConnectedDelegate;
            m_oConnectorFactory = connectorFactory;
            m_oGeolocation = geolocation;
            m_oLockService = lockService;
            // Without a posting action the update runs directly on the calling thread.
            m_oPostAction = postAction ?? ((d, obj) => d(obj));
            m_oSmartDevice = smartDevice;
            ViewService = viewService;
            m_oOpenUrlInExternalBrowser = openUrlInExternalBrowser;
            // The one polling manager of this list; each bike view model and its handlers reach it
            // through a lambda.
            m_oPolling = new PollingUpdateTaskManager(UpdateAsync, polling);
            IsConnected = isConnectedDelegate();
        }

        protected User ActiveUser { get; }
        protected IViewService ViewService { get; }
        protected Func<bool> IsConnectedDelegate { get; }

        public bool IsReportLevelVerbose { get; set; }
        public bool IsConnected { get; private set; }
        public System.Exception Exception { get; private set; }
        public BikeViewModelBase SelectedBike { get; set; }
        public bool IsBikesListVisible => Count > 0;

        public bool IsIdle
        {
            get => isIdle;
            set { isIdle = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIdle))); }
        }

        public string ActionText
        {
            get => actionText;
            // A null value is stored as empty; the notification names StatusInfoText because that
            // property is derived from ActionText.
            set { actionText = value ?? string.Empty; OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusInfoText))); }
        }

        public bool IsRunning
        {
            get => isRunning;
            set { isRunning = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRunning))); }
        }

        /// <summary>
        /// What the list is doing; else a failure of the last update, or that the phone is offline.
        /// </summary>
        public string StatusInfoText => !string.IsNullOrEmpty(ActionText) ? ActionText
            : Exception != null ? ViewModelHelper.GetShortErrorInfoText(Exception, IsReportLevelVerbose)
            : !IsConnected ? AppResources.ActivityTextConnectionStateOffline : string.Empty;

        /// <summary>
        /// The bikes of this list.
        /// </summary>
        protected abstract Task<Result<BikeCollection>> GetBikesAsync(IConnector connector);

        protected abstract string LoadingText { get; }

        public virtual async Task OnAppearing()
        {
            IsRunning = true;
            ActionText = LoadingText;
            // The loading text stays visible while polling is being started, then is cleared; the
            // Bluetooth check runs after that, on the list as it then stands.
            await m_oPolling.StartUpdateAyncPeridically();
            ActionText = string.Empty;
            IsRunning = false;
            await CheckBluetoothAsync();
        }

        public async Task OnDisappearing() => await m_oPolling.StopUpdatePeridically();

        /// <summary>
        /// Searching a Bluetooth lock on Android needs the location permission and Bluetooth on.
        /// </summary>
        private async Task CheckBluetoothAsync()
        {
            // Skipped off Android and when no bike in the list has a Bluetooth lock.
            if (m_oDevicePlatform != Device.Android || !this.Any(x => x is Bike.BluetoothLock.BikeViewModel))
            {
                return;
            }
            // The permission request's result is not checked; the Bluetooth state check below runs
            // in either case.
            if (await m_oPermissions.CheckStatusAsync() != Status.Granted)
            {
                await m_oPermissions.RequestAsync();
            }
            if (m_oBluetooth.State == BluetoothState.Off)
            {
                await ViewService.DisplayAlert(AppResources.MessageTitleHint, AppResources.ErrorFindLockBluetoothNotOn, AppResources.MessageAnswerOk);
            }
        }

        private async Task UpdateAsync()
        {
            IsConnected = IsConnectedDelegate();
            Result<BikeCollection> result = await GetBikesAsync(m_oConnectorFactory(IsConnected));
            // The result is handed to the posting action, so Update changes the collection in
            // whatever context that action runs it, not on the polling task.
            m_oPostAction(_ => Update(result), null);
        }

        /// <summary>
        /// Drops the bikes no longer in the list, updates the others and adds the new ones.
        /// </summary>
        private void Update(Result<BikeCollection> result)
        {
            Exception = result.Exception;
            // A missing response counts as an empty collection, so every shown bike is removed,
            // and the exception is kept for StatusInfoText.
            BikeCollection bikes = result.Response ?? new BikeCollection();
            // ToList takes the removals up front, so the collection is not changed while it is
            // being enumerated. Example: shown ids {1, 2}, response {2, 3}: 1 is removed here, 2
            // is updated and 3 is added below.
            foreach (var gone in this.Where(x => bikes.GetById(x.Id) == null).ToList())
            {
                Remove(gone);
            }
            // Matching is by Id; an existing entry keeps its view model and only receives the new
            // data.
            foreach (var bike in bikes)
            {
                var shown = this.FirstOrDefault(x => x.Id == bike.Id);
                if (shown != null)
                    shown.Update(bike);
                else
                    Add(CreateBikeViewModel(bike));
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusInfoText)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBikesListVisible)));
        }

        private BikeViewModelBase CreateBikeViewModel(Model.Bike.BC.BikeInfo bike)
        {
            switch (bike)
            {
                case Model.Bike.BluetoothLock.BikeInfo bluetooth:
                    // Picks the view model by the runtime type of the bike info: Bluetooth lock,
                    // backend lock, or anything else. Each one gets this list, the shared polling
                    // lambda and a callback that removes it from this collection.
                    return new Bike.BluetoothLock.BikeViewModel(new Model.Bikes.Bike.BluetoothLock.BikeInfoMutable(bluetooth), IsConnectedDelegate, m_oConnectorFactory, m_oGeolocation, m_oLockService, () => m_oPolling, m_oSmartDevice, ViewService, this, ActiveUser, m_oOpenUrlInExternalBrowser, x => Remove(x));
                case Model.Bike.CopriLock.BikeInfo copri:
                    return new Bike.CopriLock.BikeViewModel(new Model.Bikes.Bike.CopriLock.BikeInfoMutable(copri), IsConnectedDelegate, m_oConnectorFactory, m_oGeolocation, () => m_oPolling, m_oSmartDevice, ViewService, this, ActiveUser, m_oOpenUrlInExternalBrowser, x => Remove(x));
                default:
                    // The fallback gets no geolocation, smart device, browser action or removal
                    // callback.
                    return new Bike.BC.BikeViewModel(new Model.Bikes.Bike.BC.BikeInfoMutable(bike), IsConnectedDelegate, m_oConnectorFactory, () => m_oPolling, ViewService, this, ActiveUser);
            }
        }
    }
}
