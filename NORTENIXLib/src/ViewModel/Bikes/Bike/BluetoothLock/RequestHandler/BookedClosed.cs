/*
 * Handles the two actions offered for a booked bike whose lock is closed: returning the bike and
 * opening the lock. Both flows follow the same outline. Each marks the bikes view busy and stops
 * periodic view updates, then does lock and server work while showing progress in ActionText. It
 * then restarts updates, marks the view idle and asks RequestHandlerFactory for a handler that
 * matches the bike's new state. The return flow starts a location query before the confirmation
 * dialog, then sends the return, disconnects the lock, collects and submits feedback and may show
 * a mini survey. The open flow opens the lock, reads the battery level and reports the locking
 * state to the server.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using NORTENIX.Model;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Model.Bikes.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.Repository.Request;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;

using Serilog;

using Xamarin.Essentials;

#endregion

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock.RequestHandler
{
    /// <summary>
    /// Request handler for a booked bike with a closed lock. The base constructor receives the
    /// return action text for the first button, and this class adds a second button for opening the
    /// lock.
    /// </summary>
    public class BookedClosed : Base, IRequestHandler
    {

        #region Constructors

        /// <summary>
        /// Creates a instance of current class
        /// </summary>
        public BookedClosed(
            IBikeInfoMutable selectedBike,
            Func<bool> isConnectedDelegate,
            Func<bool, IConnector> connectorFactory,
            IGeolocation geolocation,
            ILocksService lockService,
            Func<IPollingUpdateTaskManager> viewUpdateManager,
            ISmartDevice smartDevice,
            IViewService viewService,
            IBikesViewModel bikesViewModel,
            IUser activeUser)
            : base(selectedBike, AppResources.ActionReturn, true, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
            // The second button opens the lock. It is made visible here in addition to the first
            // button, which the base constructor configures from ActionReturn.
            LockitButtonText = AppResources.ActionOpenAndPause;
            IsLockitButtonVisible = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reports Booked only; the closed lock is not part of this value but is held in
        /// SelectedBike.LockInfo.State, which the methods below update.
        /// </summary>
        public override InUseStateEnum State => InUseStateEnum.Booked;
        #endregion

        #region Methods
        /// <summary>
        /// Option 1 belongs to the button whose text the base constructor received as ActionReturn,
        /// so it returns the bike.
        /// </summary>
        public async Task<IRequestHandler> HandleRequestOption1()
        {
            return await ReturnBike();
        }

        /// <summary>
        /// Option 2 belongs to the button labelled ActionOpenAndPause in the constructor, so it
        /// opens the lock.
        /// </summary>
        public async Task<IRequestHandler> HandleRequestOption2()
        {
            return await OpenLock();
        }



        /// <summary>
        /// Returns the selected ride if selected bike is a bike, which can be returned. 
        /// This is, if it is locked by a lockit.
        /// </summary>
        /// 
        /// <returns>
        /// the request handler for the updated bike
        /// </returns>
        public async Task<IRequestHandler> ReturnBike()
        {
            // Every return statement in this method sets IsIdle back to true first, so the view
            // leaves its busy state on each normal exit.
            BikesViewModel.IsIdle = false;
            // This token is only used to cancel the location query when the user declines the
            // return.
            CancellationTokenSource ctsLocation = new CancellationTokenSource();
            Task<Location> currentLocationTask = null;
            // Taken before the query starts and reused later to compute the location's Age. For
            // example, if timeStamp is 12:00:10 and the location is stamped 12:00:04, Age is 6
            // seconds.
            DateTime timeStamp = DateTime.Now;
            DeviceState? deviceState = null;
            // A location is only queried when the lock is connected. In any other state the
            // return is sent without a location and the lock state is set to unknown.
            deviceState = LockService[SelectedBike.LockInfo.Id].GetDeviceState();
            if (deviceState == DeviceState.Connected)
            {
                BikesViewModel.ActionText = AppResources.ActivityTextQueryLocationStart;
                try
                {
                    // The query is started but not awaited, so it runs while the confirmation
                    // dialog below is open. If starting it throws, the error is logged and
                    // currentLocationTask stays null.
                    currentLocationTask = Geolocation.GetAsync(ctsLocation.Token, timeStamp);
                }
                catch (Exception exception)
                {
                    Log.ForContext<BookedClosed>().Information("Getting geolocation when returning bike {Bike} failed. {Exception}", SelectedBike, exception);
                }
            }

            // DisplayAlert yields false when the user answers No. In that case the pending query
            // is cancelled and the same handler is returned unchanged.
            if (!await ViewService.DisplayAlert(string.Empty, string.Format(AppResources.QuestionReturnBike, ViewModelHelper.GetFullDisplayName(SelectedBike)), AppResources.MessageAnswerYes, AppResources.MessageAnswerNo))
            {
                Log.ForContext<BookedClosed>().Information("User selected booked bike {l_oId} in order to return but action was canceled.", SelectedBike.Id);

                ctsLocation.Cancel();
                BikesViewModel.ActionText = AppResources.ActivityTextQueryLocationCancelWait;
                try
                {
                    // Task.WhenAny completes when the wrapped task finishes and does not rethrow
                    // its fault. Task.CompletedTask is used when no query was started.
                    await Task.WhenAny(new List<Task> { currentLocationTask ?? Task.CompletedTask });
                }
                catch (Exception exception)
                {
                    Log.ForContext<BookedClosed>().Information("Canceling query location failed on abort returning closed bike failed. {Exception}", SelectedBike, exception);
                }
                BikesViewModel.ActionText = string.Empty;
                BikesViewModel.IsIdle = true;
                return this;
            }

            Log.ForContext<BookedClosed>().Information("Request to return bike {bike} detected.", SelectedBike);

            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // Periodic updates stay stopped during the return. Each later path restarts them
            // before it returns.
            await ViewUpdateManager.Invoke().StopUpdatePeridically();

            Location currentLocation = null;
            LocationDto currentLocationDto = null;
            if (deviceState == DeviceState.Connected)
            {
                BikesViewModel.ActionText = AppResources.ActivityTextQueryLocation;
                try
                {
                    // WhenAny only waits; reading Result afterwards throws if the query faulted or
                    // was cancelled. That exception is caught below, currentLocation stays null
                    // and the return is sent without a location.
                    await Task.WhenAny(new List<Task> { currentLocationTask ?? Task.CompletedTask });
                    currentLocation = currentLocationTask?.Result;
                }
                catch (Exception exception)
                {
                    Log.ForContext<BookedClosed>().Information("Returning closed bike {Bike} is not possible. Cancel geolocation query failed. {Exception}", SelectedBike, exception);
                }

                // The DTO is built only when a location arrived. A missing accuracy becomes NaN
                // rather than blocking the return.
                currentLocationDto = currentLocation == null ? null : new LocationDto.Builder
                {
                    Latitude = currentLocation.Latitude,
                    Longitude = currentLocation.Longitude,
                    Accuracy = currentLocation.Accuracy ?? Double.NaN,
                    Age = timeStamp.Subtract(currentLocation.Timestamp.DateTime)
                }.Build();
            }
            else
            {
                // Unknown is set before the server call, so the lock stays in this state even if
                // the return fails below.
                SelectedBike.LockInfo.State = LockingState.Unknown;
            }

            BikesViewModel.ActionText = "Returning bike...";
            // The connection state is refreshed right before the connector is chosen, because the
            // dialog and the location wait may have taken time.
            IsConnected = IsConnectedDelegate.Invoke();
            // The operator URI is captured before the return and later used as the target of the
            // feedback submission.
            Uri feedBackUri = SelectedBike?.OperatorUri;
            BookingFinishedModel bookingFinished = null;
            try
            {
                IConnector connector = ConnectorFactory.Invoke(IsConnected);
                bookingFinished = await connector.Command.DoReturn(SelectedBike, currentLocationDto);
                // Set only after DoReturn completes without an exception, so a failed return never
                // marks the bike for removal.
                IsRemoveBikeRequired = true;
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;
                // The first matching exception type chooses the alert. All branches then restart
                // updates and return a handler from the factory, so the bike's state is
                // re-evaluated instead of keeping this handler.
                if (exception is WebConnectFailureException)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returing failed (Copri server not reachable).", SelectedBike);

                    await ViewService.DisplayAdvancedAlert(AppResources.ErrorReturnBikeNoWebTitle, $"{AppResources.ErrorReturnBikeNoWebMessage}\r\n{WebConnectFailureException.GetHintToPossibleExceptionsReasons}", exception.Message, AppResources.MessageAnswerOk);
                }
                else if (exception is NotAtStationException exceptionNotAtStation)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returning failed. COPRI returned an not at station error.", SelectedBike);

                    await ViewService.DisplayAlert(AppResources.ErrorReturnBikeTitle, string.Format(AppResources.ErrorReturnBikeNotAtStationMessage, exceptionNotAtStation.StationNr, exceptionNotAtStation.Distance), AppResources.MessageAnswerOk);
                }
                else if (exception is NoGPSDataException)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returing failed. COPRI returned an no GPS- data error.", SelectedBike);

                    await ViewService.DisplayAlert(AppResources.ErrorReturnBikeTitle, string.Format(AppResources.ErrorReturnBikeLockClosedNoGPSMessage), AppResources.MessageAnswerOk);
                }
                else if (exception is ResponseException exceptionCopri)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returing failed. COPRI returned an error.", SelectedBike);

                    await ViewService.DisplayAdvancedAlert("Statusfehler beim Zurückgeben des Rads!", $"{exceptionCopri.Message}", exceptionCopri.Response, "OK");
                }
                else
                {
                    Log.ForContext<BookedClosed>().Error("User selected booked bike {bike} but returning failed. {@l_oException}", SelectedBike.Id, exception);

                    await ViewService.DisplayAlert(AppResources.ErrorReturnBikeTitle, exception.Message, AppResources.MessageAnswerOk);
                }

                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = "";
                BikesViewModel.IsIdle = true;
                // Builds a handler from the bike's current state, which after a failed return may
                // still be booked.
                return RequestHandlerFactory.Create(
                    SelectedBike,
                    IsConnectedDelegate,
                    ConnectorFactory,
                    Geolocation,
                    LockService,
                    ViewUpdateManager,
                    SmartDevice,
                    ViewService,
                    BikesViewModel,
                    ActiveUser);
            }

            // From here on the return has succeeded on the server. Later failures are reported to
            // the user but do not undo it.
            Log.ForContext<BookedClosed>().Information("User returned bike {bike} successfully.", SelectedBike);

            BikesViewModel.ActionText = AppResources.ActivityTextDisconnectingLock;
            try
            {
                // The lock state comes from the disconnect result. If disconnecting fails, it is
                // logged and shown in ActionText, and the flow continues to feedback.
                SelectedBike.LockInfo.State = await LockService.DisconnectAsync(SelectedBike.LockInfo.Id, SelectedBike.LockInfo.Guid);
            }
            catch (Exception disconnectingLockException)
            {
                Log.ForContext<BookedClosed>().Error("Lock can not be disconnected. {Exception}", disconnectingLockException);
                BikesViewModel.ActionText = AppResources.ActivityTextErrorDisconnect;
            }

            // Co2Saving is passed as null when DoReturn produced no model. The popup's result
            // supplies the broken flag and the message sent below.
            IUserFeedback result = await ViewService.DisplayUserFeedbackPopup(bookingFinished?.Co2Saving);
            try
            {
                IConnector connector = ConnectorFactory.Invoke(IsConnected);
                // Uses the IsConnected value taken before the return, so the connector type
                // matches the one used for DoReturn.
                await connector.Command.DoSubmitFeedback(
                    new UserFeedbackDto
                    {
                        BikeId = SelectedBike.Id,
                        IsBikeBroken = result.IsBikeBroken,
                        Message = result.Message
                    },
                    feedBackUri);
            }
            catch (Exception exception)
            {
                // Whatever the failure type, the user sees the same feedback error alert; only the
                // log level differs. This path returns early, so the mini survey is skipped.
                BikesViewModel.ActionText = string.Empty;
                if (exception is ResponseException)
                {
                    Log.ForContext<BookedClosed>().Information("Submitting feedback for bike {bike} failed. COPRI returned an error.", SelectedBike);
                }
                else
                {
                    Log.ForContext<BookedClosed>().Error("Submitting feedback for bike {bike} failed. {@l_oException}", SelectedBike.Id, exception);
                }
                await ViewService.DisplayAlert(AppResources.ErrorReturnSubmitFeedbackTitle, AppResources.ErrorReturnSubmitFeedbackMessage, AppResources.MessageAnswerOk);
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = string.Empty;
                BikesViewModel.IsIdle = true;
                return RequestHandlerFactory.Create(
                    SelectedBike,
                    IsConnectedDelegate,
                    ConnectorFactory,
                    Geolocation,
                    LockService,
                    ViewUpdateManager,
                    SmartDevice,
                    ViewService,
                    BikesViewModel,
                    ActiveUser);
            }

            // The survey is shown only when the return produced a model with at least one
            // question.
            if (bookingFinished != null && bookingFinished.MiniSurvey.Questions.Count > 0)
            {
                await ViewService.PushModalAsync(ViewTypes.MiniSurvey);
            }

            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            // The factory picks a handler for the returned bike's new state.
            return RequestHandlerFactory.Create(
                SelectedBike,
                IsConnectedDelegate,
                ConnectorFactory,
                Geolocation,
                LockService,
                ViewUpdateManager,
                SmartDevice,
                ViewService,
                BikesViewModel,
                ActiveUser);
        }

        public async Task<IRequestHandler> OpenLock()
        {
            Log.ForContext<BookedClosed>().Information("User request to unlock bike {bike}.", SelectedBike);
            // Busy flag and stopped updates follow the same pattern as ReturnBike; each return
            // below restores both.
            BikesViewModel.IsIdle = false;
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            await ViewUpdateManager.Invoke().StopUpdatePeridically();

            BikesViewModel.ActionText = AppResources.ActivityTextOpeningLock;
            try
            {
                // A null result from OpenAsync means the lock reported no state, which is mapped
                // to Unknown rather than assumed open.
                LockitLockingState? lockitState = await LockService[SelectedBike.LockInfo.Id].OpenAsync();
                SelectedBike.LockInfo.State = lockitState.HasValue ? LockInfoHelper.GetLockingState(lockitState.Value) : LockingState.Unknown;
            }
            catch (Exception exception)
            {
                // ActionText is cleared so the alert is not shown over a stale progress message.
                BikesViewModel.ActionText = string.Empty;
                if (exception is OutOfReachException)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockOutOfReachMessage, AppResources.MessageAnswerOk);
                }
                else if (exception is CouldntOpenBoldIsBlockedException)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. Bold is blocked. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockBoldBlockedMessage, AppResources.MessageAnswerOk);
                }
                else if (exception is CouldntOpenBoldWasBlockedException)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. Bold was or is blocked. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockStillOpenTitle, AppResources.ErrorOpenLockBoldWasBlockedMessage, "OK");
                }
                else if (exception is CouldntOpenInconsistentStateExecption && (exception as CouldntOpenInconsistentStateExecption).State == LockingState.Closed)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. lock reports state closed. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockStillClosedMessage, "OK");
                }
                else
                {
                    Log.ForContext<BookedClosed>().Error("Lock can not be opened. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, exception.Message, "OK");
                }

                // After any failure the lock state comes from the exception if it is a
                // StateAwareException, otherwise it becomes Unknown.
                SelectedBike.LockInfo.State = (exception as StateAwareException)?.State ?? LockingState.Unknown;
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = string.Empty;
                BikesViewModel.IsIdle = true;
                return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, LockService, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
            }

            BikesViewModel.ActionText = AppResources.ActivityTextReadingChargingLevel;
            try
            {
                // The battery is read only after a successful open. A failure leaves
                // BatteryPercentage unchanged, changes only ActionText and does not stop the flow.
                SelectedBike.LockInfo.BatteryPercentage = await LockService[SelectedBike.LockInfo.Id].GetBatteryPercentageAsync();
            }
            catch (Exception accuException)
            {
                if (accuException is OutOfReachException)
                {
                    Log.ForContext<BookedClosed>().Debug("Akkustate can not be read, bike out of range. {Exception}", accuException);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorReadingChargingLevelOutOfReach;
                }
                else
                {
                    Log.ForContext<BookedClosed>().Error("Akkustate can not be read. {Exception}", accuException);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorReadingChargingLevelGeneral;
                }
            }

            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdatingLockingState;
            // The connection state is refreshed before reporting the new locking state to the
            // server.
            IsConnected = IsConnectedDelegate.Invoke();

            try
            {
                IConnector connector = ConnectorFactory.Invoke(IsConnected);
                // Sends the bike's updated lock state to the server. Failures change only
                // ActionText, so the local open state is kept even if the server was not updated.
                await connector.Command.UpdateLockingStateAsync(SelectedBike);
            }
            catch (Exception exception)
            {
                if (exception is WebConnectFailureException)
                {
                    Log.ForContext<BookedClosed>().Information("User locked bike {bike} in order to pause ride but updating failed (Copri server not reachable).", SelectedBike);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorNoWebUpdateingLockstate;
                }
                else if (exception is ResponseException exceptionCopri)
                {
                    Log.ForContext<BookedClosed>().Information("User locked bike {bike} in order to pause ride but updating failed. {response}.", SelectedBike, exceptionCopri.Response);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorStatusUpdateingLockstate;
                }
                else
                {
                    Log.ForContext<BookedClosed>().Error("User locked bike {bike} in order to pause ride but updating failed . {@l_oException}", SelectedBike.Id, exception);
                    BikesViewModel.ActionText = AppResources.ActivityTextErrorConnectionUpdateingLockstate;
                }
            }

            // Logged and handled as success even when reading the battery or updating the server
            // failed, because neither step ends the flow.
            Log.ForContext<BookedClosed>().Information("User paused ride using {bike} successfully.", SelectedBike);
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            // The factory builds a handler from the lock state set above, so a successful open
            // leads to a handler for an opened lock.
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, LockService, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }

        #endregion
    }
}
