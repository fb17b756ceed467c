/*
 * Handles requests for a bike that is reserved while its Bluetooth lock is not connected. It
 * offers two actions: cancel the reservation, or find the lock, then book and open the bike. Each
 * action marks the bikes view model as busy, stops periodic view updates, and talks to the server
 * through a connector built from the connectivity read just before each command. It talks to the
 * lock through the lock service and reports progress through ActionText. Every path that stopped
 * the updates restarts them and sets IsIdle back to true. Early exits return this handler, and
 * later ones return a handler newly created by RequestHandlerFactory from the same dependencies.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.Model.Bikes.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.State;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.Services.Geolocation;
using NORTENIX.Model.User;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Tdo;
using NORTENIX.View;
using Serilog;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Model.Bike.BluetoothLock;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock.RequestHandler
{
    /// <summary>
    /// Request handler for the reserved, lock-disconnected case, sharing its dependencies and state
    /// through Base.
    /// </summary>
    public class ReservedDisconnected : Base, IRequestHandler
    {
        /// <summary>
        /// Passes the cancel-request action text and a true flag to Base along with the shared
        /// dependencies, so that Base holds them for both request options.
        /// </summary>
        public ReservedDisconnected(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser) : base(selectedBike, AppResources.ActionCancelRequest, true, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
            // For this state the lock button is shown with the search-lock label.
            LockitButtonText = AppResources.ActionSearchLock;
            IsLockitButtonVisible = true;
        }

        /// <summary>
        /// Reports Reserved to any caller that inspects the handler's state.
        /// </summary>
        override public InUseStateEnum State => InUseStateEnum.Reserved;

        /// <summary>
        /// First option: cancels the reservation after the user confirms it.
        /// </summary>
        public async Task<IRequestHandler> HandleRequestOption1()
        {
            return await CancelReservation();
        }

        /// <summary>
        /// Second option: searches the lock, then books the bike and opens the lock.
        /// </summary>
        public async Task<IRequestHandler> HandleRequestOption2()
        {
            return await ConnectLockAndBook();
        }

        /// <summary>
        /// Asks for confirmation, then cancels the reservation on the server. Success sets
        /// IsRemoveBikeRequired. Both success and failure restart updates and return a freshly
        /// created handler, so the caller should replace its current handler with the result.
        /// </summary>
        public async Task<IRequestHandler> CancelReservation()
        {
            // Marks the view busy for the whole request; every return path below sets IsIdle back
            // to true.
            BikesViewModel.IsIdle = false;

            bool l_oChooseAction = await ViewService.DisplayAlert(String.Empty, String.Format(AppResources.QuestionCancelReservation, SelectedBike.GetFullDisplayName()), AppResources.QuestionAnswerYes, AppResources.QuestionAnswerNo);
            // Declining returns this unchanged. Periodic updates have not been stopped yet, so
            // only IsIdle has to be restored.
            if (!l_oChooseAction)
            {
                Log.ForContext<ReservedDisconnected>().Information("User selected reserved bike {l_oId} in order to cancel reservation but action was canceled.", SelectedBike.Id);
                BikesViewModel.IsIdle = true;
                return this;
            }
            Log.ForContext<ReservedDisconnected>().Information("User selected reserved bike {l_oId} in order to cancel reservation.", SelectedBike.Id);
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // Once updates are stopped here, every later exit path must call
            // StartUpdateAyncPeridically again, or the bike list would no longer refresh.
            await ViewUpdateManager().StopUpdatePeridically();

            BikesViewModel.ActionText = AppResources.ActivityTextCancelingReservation;
            // Connectivity is read again right before the command because it may have changed
            // while the dialog was open; the result selects which connector the factory builds.
            IsConnected = IsConnectedDelegate();
            try
            {
                await ConnectorFactory(IsConnected).Command.DoCancelReservation(SelectedBike);
                // Set only after the server accepted the cancel; an exception thrown by
                // DoCancelReservation skips it.
                IsRemoveBikeRequired = true;
            }
            catch (Exception l_oException)
            {
                // Each known failure type gets its own log level and alert. The connection failure
                // adds the hint text from WebConnectFailureException on a second line after the
                // exception message.
                BikesViewModel.ActionText = String.Empty;
                if (l_oException is InvalidAuthorizationResponseException)
                {
                    Log.ForContext<ReservedDisconnected>().Error("User selected reserved bike {l_oId} but canceling reservation failed (Invalid auth. response).", SelectedBike.Id);
                    await ViewService.DisplayAlert("Fehler beim Aufheben der Reservierung!", l_oException.Message, "OK");
                }
                else if (l_oException is WebConnectFailureException)
                {
                    Log.ForContext<ReservedDisconnected>().Information("User selected reserved bike {l_oId} but cancel reservation failed (Copri server not reachable).", SelectedBike.Id);
                    await ViewService.DisplayAlert("Verbingungsfehler beim Aufheben der Reservierung!", String.Format("{0}\r\n{1}", l_oException.Message, WebConnectFailureException.GetHintToPossibleExceptionsReasons), "OK");
                }
                else
                {
                    Log.ForContext<ReservedDisconnected>().Error("User selected reserved bike {l_oId} but cancel reservation failed. {@l_oException}.", SelectedBike.Id, l_oException);
                    await ViewService.DisplayAlert("Fehler beim Aufheben der Reservierung!", l_oException.Message, "OK");
                }

                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;
                // Even after a failed cancel, a new handler is returned rather than this, unlike
                // the early decline path.
                return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
            }

            Log.ForContext<ReservedDisconnected>().Information("User canceled reservation of bike {l_oId} successfully.", SelectedBike.Id);
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = String.Empty;
            BikesViewModel.IsIdle = true;
            return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
        }

        /// <summary>
        /// Runs these steps in order: server auth key calculation, a lock search with user-driven
        /// retries, a booking confirmation, booking, opening the lock, a battery read and a
        /// locking-state upload. Failures up to the end of the lock search return this; from the
        /// confirmation on, every exit returns a newly created handler.
        /// </summary>
        async public Task<IRequestHandler> ConnectLockAndBook()
        {
            // The busy flag and the stopped updates follow the same pairing as in
            // CancelReservation.
            BikesViewModel.IsIdle = false;

            Log.ForContext<ReservedDisconnected>().Information("Request to search for {bike} detected.", SelectedBike);
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            await ViewUpdateManager().StopUpdatePeridically();
            BikesViewModel.ActionText = AppResources.ActivityTextQuerryServer;
            // Connectivity is read again before the server call so the connector matches the
            // current state.
            IsConnected = IsConnectedDelegate();
            try
            {
                // The auth keys must be computed on the server before the lock is contacted. If
                // this fails, no lock search is attempted and the handler stays as is.
                await ConnectorFactory(IsConnected).Command.CalculateAuthKeys(SelectedBike);
            }
            catch (Exception l_oException)
            {
                BikesViewModel.ActionText = String.Empty;
                if (l_oException is WebConnectFailureException)
                {
                    Log.ForContext<ReservedDisconnected>().Information("User selected requested bike {l_oId} to connect to lock. (Copri server not reachable).", SelectedBike.Id);
                    await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorConnectLockReservedBikeNoWebMessage + "\r\n" + l_oException.Message + "\r\n" + WebConnectFailureException.GetHintToPossibleExceptionsReasons, AppResources.MessageAnswerOk);
                }
                else
                {
                    Log.ForContext<ReservedDisconnected>().Error("User selected requested bike {l_oId} to scan for lock. {@l_oException}", SelectedBike.Id, l_oException);
                    await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorConnectLockGeneralErrorMessage + "\r\n" + l_oException.Message, AppResources.MessageAnswerOk);
                }
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;
                return this;
            }
            // Connect/Find lock
            LockInfoTdo l_oFoundLock = null;
            // retry becomes false when the user cancels or a condition the user must fix first is
            // reported. tries counts attempts starting at 1 and drives both the per-attempt
            // timeout and the escalation of the error message.
            bool retry = true;
            int tries = 1;
            // The loop leaves through its condition only once ConnectAsync has returned a lock;
            // every other way out returns from inside the loop.
            while (retry && (l_oFoundLock == null))
            {
                BikesViewModel.ActionText = AppResources.ActivityTextSearchingLock;
                try
                {
                    // The lock is addressed by its id and guid and authenticated with the seed and
                    // user key held in LockInfo. The timeout comes from GetSingleConnect for the
                    // current attempt number.
                    l_oFoundLock = await LockService.ConnectAsync(new LockInfoAuthTdo.Builder
                    {
                        Id = SelectedBike.LockInfo.Id,
                        Guid = SelectedBike.LockInfo.Guid,
                        K_seed = SelectedBike.LockInfo.Seed,
                        K_u = SelectedBike.LockInfo.UserKey,
                    }.Build(), LockService.TimeOut.GetSingleConnect(tries));
                    // Skips the retry handling below, so tries is not incremented; the loop
                    // condition then ends the loop if a lock was returned.
                    continue;
                }
                catch (Exception l_oConnectingExpetion)
                {
                    BikesViewModel.ActionText = string.Empty;
                    // Bluetooth off, missing location permission and location off end the search
                    // without offering a retry, because another attempt cannot succeed until the
                    // user changes a device setting.
                    if (l_oConnectingExpetion is ConnectBluetoothNotOnException)
                    {
                        retry = false;
                        await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorFindLockBluetoothNotOn, AppResources.MessageAnswerOk);
                    }
                    else if (l_oConnectingExpetion is ConnectLocationPermissionMissingException)
                    {
                        retry = false;
                        await ViewService.DisplayAlert(AppResources.MessageConnectLockErrorTitle, AppResources.ErrorFindLockLocationPermissionMissing, AppResources.MessageAnswerOk);
                    }
                    else if (l_oConnectingExpetion is ConnectLocationOffException)
                    {
                        retry = false;
                        await ViewService.DisplayAlert(AppResources.MessageConnectLockErrorTitle, AppResources.ErrorFindLockLocationOff, AppResources.MessageAnswerOk);
                    }
                    else if (l_oConnectingExpetion is OutOfReachException)
                    {
                        Log.ForContext<ReservedDisconnected>().Debug("Lock state can not be retrieved. {Exception}", l_oConnectingExpetion);
                        // When the lock is out of reach, the user chooses; answering with retry
                        // keeps the loop going.
                        retry = await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorFindLockReservedBikeOutOfReachMessage, AppResources.MessageAnswerRetry, AppResources.MessageAnswerCancel);
                    }
                    else
                    {
                        Log.ForContext<BookedDisconnected>().Error("Lock can not be found. {Exception}", l_oConnectingExpetion);
                        // Express concern, when this fails for the second time
                        string l_strSearchErrorMessage;
                        // Example: the first failure has tries 1 and shows
                        // ErrorReservedSearchMessage. After one retry tries is 2, so this and
                        // every further failure show the escalation message.
                        if (tries < 2)
                        {
                            l_strSearchErrorMessage = AppResources.ErrorReservedSearchMessage;
                        }
                        else
                        {
                            l_strSearchErrorMessage = AppResources.ErrorReservedSearchMessageEscalationLevel1;
                        }
                        Log.ForContext<ReservedDisconnected>().Error("Lock state can not be retrieved. {Exception}", l_oConnectingExpetion);
                        retry = await ViewService.DisplayAdvancedAlert(AppResources.MessageErrorConnectTitle, l_strSearchErrorMessage, "", AppResources.MessageAnswerRetry, AppResources.MessageAnswerCancel);
                    }
                }
                // A retry increments tries, so the next ConnectAsync call gets the timeout
                // GetSingleConnect gives for the following attempt, and a later failure escalates
                // its message.
                if (retry)
                {
                    tries++;
                    continue;
                }
                // Without a retry, updates are restarted and this handler is kept, since nothing
                // was changed on the server or the lock.
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;
                return this;
            }
            // A returned lock without a state is treated like a missing lock, because the state
            // value is read right below.
            if (l_oFoundLock == null || l_oFoundLock.State == null)
            {
                Log.ForContext<ReservedDisconnected>().Information("Lock for bike {bike} not found.", SelectedBike);
                BikesViewModel.ActionText = "";
                await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorFindLockReservedBikeNoStausMessage, AppResources.MessageAnswerOk);
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;
                return this;
            }
            // The raw lock state is mapped into the model's locking state. The guid reported by
            // the lock is stored so that later calls such as DisconnectAsync address the lock by
            // it.
            SelectedBike.LockInfo.State = LockInfoHelper.GetLockingState(l_oFoundLock.State.Value);
            SelectedBike.LockInfo.Guid = l_oFoundLock?.Guid ?? new Guid();
            Log.ForContext<ReservedDisconnected>().Information($"State for bike {SelectedBike.Id} updated successfully. Value is {SelectedBike.LockInfo.State}.");

            BikesViewModel.ActionText = String.Empty;
            // The user decides only now, after the lock was found and connected, whether to book
            // the bike.
            if (!await ViewService.DisplayAlert(String.Empty, String.Format(AppResources.QuestionOpenLockAndBookBike, SelectedBike.GetFullDisplayName()), AppResources.MessageAnswerYes, AppResources.MessageAnswerNo))
            {
                Log.ForContext<ReservedDisconnected>().Information("User selected recently requested bike {bike} in order to reserve but did deny to book bike.", SelectedBike);
                BikesViewModel.ActionText = AppResources.ActivityTextDisconnectingLock;
                try
                {
                    // Declining disconnects the lock and stores the state it reports. A disconnect
                    // failure is logged and shown in ActionText, and a new handler is still
                    // returned.
                    LockingState l_oLockState = await LockService.DisconnectAsync(SelectedBike.LockInfo.Id, SelectedBike.LockInfo.Guid);
                    SelectedBike.LockInfo.State = l_oLockState;
                }
                catch (Exception oException)
                {
                    Log.ForContext<ReservedDisconnected>().Error("Lock can not be disconnected. {Exception}", oException);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorDisconnect;
                }
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;

                return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
            }

            Log.ForContext<ReservedDisconnected>().Information("User selected recently requested bike {bike} in order to book.", SelectedBike);
            BikesViewModel.ActionText = AppResources.ActivityTextRentingBike;
            // Connectivity is read again before booking, as before every server command.
            IsConnected = IsConnectedDelegate();
            try
            {
                // A booking failure returns a new handler without trying to open the lock.
                await ConnectorFactory(IsConnected).Command.DoBook(SelectedBike);
            }
            catch (Exception l_oException)
            {
                BikesViewModel.ActionText = String.Empty;
                if (l_oException is WebConnectFailureException)
                {
                    Log.ForContext<ReservedDisconnected>().Information("User selected recently requested bike {l_oId} but booking failed (Copri server not reachable).", SelectedBike.Id);
                    await ViewService.DisplayAdvancedAlert(AppResources.MessageRentingBikeErrorConnectionTitle, WebConnectFailureException.GetHintToPossibleExceptionsReasons, l_oException.Message, AppResources.MessageAnswerOk);
                }
                else
                {
                    Log.ForContext<ReservedDisconnected>().Error("User selected recently requested bike {l_oId} but reserving failed. {@l_oException}", SelectedBike.Id, l_oException);
                    await ViewService.DisplayAdvancedAlert(AppResources.MessageRentingBikeErrorGeneralTitle, String.Empty, l_oException.Message, AppResources.MessageAnswerOk);
                }
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;
                return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
            }
            BikesViewModel.ActionText = AppResources.ActivityTextOpeningLock;
            try
            {
                // OpenAsync may return null, which is stored as LockingState.Unknown; otherwise
                // the value is mapped like the search result.
                LockitLockingState? l_oNewState = await LockService[SelectedBike.LockInfo.Id].OpenAsync();
                SelectedBike.LockInfo.State = l_oNewState != null ? LockInfoHelper.GetLockingState(l_oNewState.Value) : LockingState.Unknown;
            }
            catch (Exception l_oException)
            {
                BikesViewModel.ActionText = String.Empty;
                if (l_oException is OutOfReachException)
                {
                    Log.ForContext<ReservedDisconnected>().Debug("Lock can not be opened. {Exception}", l_oException);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockOutOfReachMessage, AppResources.MessageAnswerOk);
                }
                else if (l_oException is CouldntOpenBoldIsBlockedException)
                {
                    Log.ForContext<ReservedDisconnected>().Debug("Lock can not be opened. Bold is blocked. {Exception}", l_oException);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockBoldBlockedMessage, AppResources.MessageAnswerOk);
                }
                else if (l_oException is CouldntOpenBoldWasBlockedException)
                {
                    Log.ForContext<ReservedDisconnected>().Debug("Lock can not be opened. Bold was or is blocked. {Exception}", l_oException);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockStillOpenTitle, AppResources.ErrorOpenLockBoldWasBlockedMessage, AppResources.MessageAnswerOk);
                }
                else if (l_oException is CouldntOpenInconsistentStateExecption && ((StateAwareException)l_oException).State == LockingState.Closed)
                {
                    Log.ForContext<ReservedDisconnected>().Debug("Lock can not be opened. lock reports state closed. {Exception}", l_oException);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockStillClosedMessage, AppResources.MessageAnswerOk);
                }
                else
                {
                    Log.ForContext<ReservedDisconnected>().Error("Lock can not be opened. {Exception}", l_oException);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, l_oException.Message, AppResources.MessageAnswerOk);
                }
                // A state-aware exception carries the state the lock reported, and that state is
                // kept; any other failure leaves the state Unknown.
                SelectedBike.LockInfo.State = l_oException is StateAwareException ? ((StateAwareException)l_oException).State : LockingState.Unknown;
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = String.Empty;
                BikesViewModel.IsIdle = true;
                return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
            }

            // A lock not reported as open ends the flow here, skipping the battery read and the
            // server update. This covers a closed state from the lock and the Unknown set for a
            // null result.
            if (SelectedBike.LockInfo.State != LockingState.Open)
            {
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = "";
                BikesViewModel.IsIdle = true;
                return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
            }
            // Battery read failures are not fatal: only ActionText reports them, and the flow
            // continues.
            BikesViewModel.ActionText = AppResources.ActivityTextReadingChargingLevel;
            try
            {
                SelectedBike.LockInfo.BatteryPercentage = await LockService[SelectedBike.LockInfo.Id].GetBatteryPercentageAsync();
            }
            catch (Exception oException)
            {
                if (oException is OutOfReachException)
                {
                    Log.ForContext<ReservedDisconnected>().Debug("Akkustate can not be read, bike out of range. {Exception}", oException);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorReadingChargingLevelOutOfReach;
                }
                else
                {
                    Log.ForContext<ReservedDisconnected>().Error("Akkustate can not be read. {Exception}", oException);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorReadingChargingLevelGeneral;
                }
            }

            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdatingLockingState;
            // The open locking state is sent to the server using a freshly selected connector.
            // Failures are reported only in ActionText and leave the booking as it is.
            IsConnected = IsConnectedDelegate();
            try
            {
                await ConnectorFactory(IsConnected).Command.UpdateLockingStateAsync(SelectedBike);
            }
            catch (Exception exception)
            {
                if (exception is WebConnectFailureException)
                {
                    Log.ForContext<ReservedDisconnected>().Information("User locked bike {bike} in order to pause ride but updating failed (Copri server not reachable).", SelectedBike);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorNoWebUpdateingLockstate;
                }
                else if (exception is ResponseException rexception)
                {
                    Log.ForContext<ReservedDisconnected>().Information("User locked bike {bike} in order to pause ride but updating failed. {response}.", SelectedBike, rexception.Response);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorStatusUpdateingLockstate;
                }
                else
                {
                    Log.ForContext<ReservedDisconnected>().Error("User locked bike {bike} in order to pause ride but updating failed . {@l_oException}", SelectedBike.Id, exception);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorConnectionUpdateingLockstate;
                }
            }
            // Reached whether or not the battery read and the state update succeeded; any error
            // text they left in ActionText is replaced by the updater text that follows.
            Log.ForContext<ReservedDisconnected>().Information("User reserved bike {bike} successfully.", SelectedBike);
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = String.Empty;
            BikesViewModel.IsIdle = true;

            return RequestHandlerFactory.Create(selectedBike: SelectedBike, isConnectedDelegate: IsConnectedDelegate, connectorFactory: ConnectorFactory, geolocation: Geolocation, lockService: LockService, viewUpdateManager: ViewUpdateManager, smartDevice: SmartDevice, viewService: ViewService, bikesViewModel: BikesViewModel, activeUser: ActiveUser);
        }

    }
}
