/*
 * Handles the two actions offered for a rented bike whose lock is closed: returning the bike and
 * opening the lock to pause the ride. Both actions follow the same sequence: mark the bikes view
 * busy, stop periodic view updates, call a connector command, and turn any failure into an alert
 * chosen by exception type. They then restart updates, mark the view idle and return a new handler
 * built by RequestHandlerFactory from the same dependencies. A successful return also shows a
 * feedback popup and submits its answers to the operator URI read before the return. It then opens
 * a mini survey when the return result contains questions.
 */
namespace NORTENIX.ViewModel.Bikes.Bike.CopriLock.RequestHandler
{
    using BluetoothLock;
    using Model.Connector;
    using Model.State;
    using Model.Bikes.Bike.CopriLock;
    using Model.Device;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using View;
    using Serilog;
    using MultilingualResources;
    using Model;
    using Repository.Exception;
    using Services.Geolocation;
    using Model.User;

    // Kontext:
    // Rad ist gemietet (bCurrentBookingIsActive = true)
    // 
    // Mögliche Tasks:  "Zurückgeben" (Mieten beenden) 
    //                  "Rad öffnen" (Fahrt unterbrechen) 
    public class BookedClosed : Base, IRequestHandler
    {
        /// <summary>
        /// Passes the return caption and true to Base, and labels the lockit button for opening and
        /// pausing, which HandleRequestOption2 carries out.
        /// </summary>
        public BookedClosed(
            IBikeInfoMutable selectedBike,
            Func<bool> isConnectedDelegate,
            Func<bool, IConnector> connectorFactory,
            IGeolocation geolocation,
            Func<IPollingUpdateTaskManager> viewUpdateManager,
            ISmartDevice smartDevice,
            IViewService viewService,
            IBikesViewModel bikesViewModel,
            IUser activeUser)
            : base(
                selectedBike, 
                AppResources.ActionReturn, 
                true,
                isConnectedDelegate,
                connectorFactory,
                geolocation,
                viewUpdateManager,
                smartDevice,
                viewService,
                bikesViewModel,
                activeUser)
        {
            LockitButtonText = AppResources.ActionOpenAndPause;
            IsLockitButtonVisible = true;
        }

        /// <summary>
        /// Reported as Booked regardless of the lock; the closed or open lock state is kept
        /// separately in SelectedBike.LockInfo.
        /// </summary>
        public override InUseStateEnum State => InUseStateEnum.Booked;

        // Das Rad wird zurueckgegeben
        public async Task<IRequestHandler> HandleRequestOption1()
        {
            return await ReturnBike();
        }

        // Das Schloß wird geoeffnet
        public async Task<IRequestHandler> HandleRequestOption2()
        {
            return await OpenLock();
        }

        /// <summary>
        /// Asks for confirmation first; answering No returns this same handler without stopping
        /// updates or contacting the connector.
        /// </summary>
        public async Task<IRequestHandler> ReturnBike()
        {
            // Set busy before the dialog; every exit path below sets IsIdle back to true.
            BikesViewModel.IsIdle = false;
            if (!await ViewService.DisplayAlert(string.Empty, string.Format(AppResources.QuestionReturnBike, SelectedBike.GetFullDisplayName()), AppResources.MessageAnswerYes, AppResources.MessageAnswerNo))
            {
                Log.ForContext<BookedClosed>().Information("User selected booked bike {l_oId} in order to return but action was canceled.", SelectedBike.Id);
                BikesViewModel.IsIdle = true;
                return this;
            }

            // Request rueckgabe of bike
            Log.ForContext<BookedClosed>().Information("Request to return bike {bike} detected.", SelectedBike);

            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // Updates stay stopped while the return and feedback requests run; each of the three
            // exit paths after this point restarts them.
            await ViewUpdateManager.Invoke().StopUpdatePeridically();

            BikesViewModel.ActionText = "Returning bike...";
            // Connection state is refreshed here, and the same value is reused later for the
            // feedback submission.
            IsConnected = IsConnectedDelegate.Invoke();
            // Read before DoReturn and passed afterwards to DoSubmitFeedback as its target; a null
            // SelectedBike gives a null URI here.
            var feedBackUri = SelectedBike?.OperatorUri;
            BookingFinishedModel bookingFinished;
            try
            {
                bookingFinished = await ConnectorFactory.Invoke(IsConnected).Command.DoReturn(SelectedBike);
                // Only reached when DoReturn completes without throwing, so a failed return leaves
                // the flag unchanged.
                IsRemoveBikeRequired = true;
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;

                // Branches are checked in order and the first matching type picks the dialog; for
                // example, a NotAtStationException fills the message with its StationNr and
                // Distance.
                if (exception is WebConnectFailureException)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returing failed (Copri server not reachable).", SelectedBike);
                    await ViewService.DisplayAdvancedAlert(
                            AppResources.ErrorReturnBikeNoWebTitle,
                            string.Join("\r\n", AppResources.ErrorReturnBikeNoWebMessage, WebConnectFailureException.GetHintToPossibleExceptionsReasons),
                            exception.Message,
                            AppResources.MessageAnswerOk);
                }
                else if (exception is NotAtStationException notAtStationException)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returning failed. COPRI returned an not at station error.", SelectedBike);
                    await ViewService.DisplayAlert(AppResources.ErrorReturnBikeTitle,
                    string.Format(AppResources.ErrorReturnBikeNotAtStationMessage, notAtStationException.StationNr, notAtStationException.Distance), AppResources.MessageAnswerOk);
                }
                else if (exception is NoGPSDataException)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returing failed. COPRI returned an no GPS- data error.", SelectedBike);
                    await ViewService.DisplayAlert(AppResources.ErrorReturnBikeTitle,
                        string.Format(AppResources.ErrorReturnBikeLockClosedNoGPSMessage), AppResources.MessageAnswerOk);
                }
                else if (exception is ResponseException responseException)
                {
                    Log.ForContext<BookedClosed>().Information("User selected booked bike {bike} but returing failed. COPRI returned an error.", SelectedBike);
                    await ViewService.DisplayAdvancedAlert(
                        "Statusfehler beim Zurückgeben des Rads!",
                        responseException.Message,
                        responseException.Response,
                        "OK");
                }
                else
                {
                    // Only this fallback logs at Error level; the recognised return failures above
                    // log as Information.
                    Log.ForContext<BookedClosed>().Error("User selected booked bike {bike} but returning failed. {@l_oException}", SelectedBike.Id, exception);
                    await ViewService.DisplayAlert(AppResources.ErrorReturnBikeTitle, exception.Message, AppResources.MessageAnswerOk);
                }
                // Start view update:
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                // Updates restart before the handler is rebuilt, so the view resumes polling even
                // though the return failed.
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = "";
                BikesViewModel.IsIdle = true;
                // In case of exception, this request handler remains active.
                return RequestHandlerFactory.Create(
                    SelectedBike,
                    IsConnectedDelegate,
                    ConnectorFactory,
                    Geolocation,
                    ViewUpdateManager,
                    SmartDevice,
                    ViewService,
                    BikesViewModel,
                    ActiveUser);
            }

            // Success. Proceed to user feedback:
            Log.ForContext<BookedClosed>().Information("User returned bike {bike} successfully.", SelectedBike);
            // The popup receives the CO2 saving from the return result, or null when DoReturn
            // returned no result.
            var userFeedBackResult = await ViewService.DisplayUserFeedbackPopup(bookingFinished?.Co2Saving);

            try
            {
                // Sent with the IsConnected value read before the return; the call's result is not
                // used.
                await ConnectorFactory.Invoke(IsConnected).Command.DoSubmitFeedback(new UserFeedbackDto
                {
                    BikeId = SelectedBike.Id,
                    IsBikeBroken = userFeedBackResult.IsBikeBroken,
                    Message = userFeedBackResult.Message,
                }, feedBackUri);
            }
            catch (Exception ex)
            {
                // The bike is already returned when this runs, so a feedback failure only produces
                // an alert and still ends with a rebuilt handler.
                BikesViewModel.ActionText = string.Empty;
                // Display different error message if request failed due to server error:
                if (ex is ResponseException)
                    Log.ForContext<BookedClosed>().Information("Submitting feedback for bike {bike} failed. COPRI returned an error.", SelectedBike);
                else
                    Log.ForContext<BookedClosed>().Error("Submitting feedback for bike {bike} failed. {@l_oException}", SelectedBike.Id, ex);

                await ViewService.DisplayAlert(AppResources.ErrorReturnSubmitFeedbackTitle, AppResources.ErrorReturnSubmitFeedbackMessage, AppResources.MessageAnswerOk);
                // Start view update:
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = string.Empty;
                BikesViewModel.IsIdle = true;
                // In case of exception, this request handler remains active.
                return RequestHandlerFactory.Create(
                    SelectedBike,
                    IsConnectedDelegate,
                    ConnectorFactory,
                    Geolocation,
                    ViewUpdateManager,
                    SmartDevice,
                    ViewService,
                    BikesViewModel,
                    ActiveUser);
            }

            // The survey opens only when the return produced a result with at least one question;
            // it is pushed before updates restart.
            if (bookingFinished != null && bookingFinished.MiniSurvey.Questions.Count > 0)
            {
                await ViewService.PushModalAsync(ViewTypes.MiniSurvey);
            }
            // Start view update:
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            // A new handler is built from the same dependencies instead of returning this one.
            return RequestHandlerFactory.Create(
                SelectedBike,
                IsConnectedDelegate,
                ConnectorFactory,
                Geolocation,
                ViewUpdateManager,
                SmartDevice,
                ViewService,
                BikesViewModel,
                ActiveUser);
        }

        /// <summary>
        /// Unlike ReturnBike, there is no confirmation and IsConnected is not refreshed, so the
        /// value stored last is used.
        /// </summary>
        public async Task<IRequestHandler> OpenLock()
        {
            Log.ForContext<BookedClosed>().Information("User request to unlock bike {bike}.", SelectedBike);
            BikesViewModel.IsIdle = false;
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            await ViewUpdateManager.Invoke().StopUpdatePeridically();
            BikesViewModel.ActionText = AppResources.ActivityTextOpeningLock;
            try
            {
                // On success the lock state is not written here; only the failure path below
                // updates SelectedBike.LockInfo.State.
                await ConnectorFactory.Invoke(IsConnected).Command.OpenLockAsync(SelectedBike);
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;
                // Each recognised lock exception maps to its own message; unknown exceptions show
                // their own text and log at Error level.
                if (exception is Services.CopriLock.Exception.OutOfReachException)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockOutOfReachMessage, AppResources.MessageAnswerOk);
                }
                else if (exception is Services.CopriLock.Exception.CouldntOpenBoldIsBlockedException)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. Bold is blocked. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, AppResources.ErrorOpenLockBoldBlockedMessage, AppResources.MessageAnswerOk);
                }
                else if (exception is Services.CopriLock.Exception.CouldntOpenBoldWasBlockedException)
                {
                    Log.ForContext<BookedClosed>().Debug("Lock can not be opened. Bold was or is blocked. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockStillOpenTitle, AppResources.ErrorOpenLockBoldWasBlockedMessage, "OK");
                }
                else
                {
                    Log.ForContext<BookedClosed>().Error("Lock can not be opened. {Exception}", exception);
                    await ViewService.DisplayAlert(AppResources.ErrorOpenLockTitle, exception.Message, "OK");
                }

                // An exception that carries a lock state stores that state on the bike; any other
                // exception, or one with a null state, sets the lock to Failed.
                SelectedBike.LockInfo.State = (exception as Services.CopriLock.Exception.StateAwareException)?.State ?? Model.Bikes.Bike.CopriLock.LockingState.Failed;

                // Start view update:
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = string.Empty;
                BikesViewModel.IsIdle = true;
                // In case of exception, this request handler remains active.
                return RequestHandlerFactory.Create(
                    SelectedBike,
                    IsConnectedDelegate,
                    ConnectorFactory,
                    Geolocation,
                    ViewUpdateManager,
                    SmartDevice,
                    ViewService,
                    BikesViewModel,
                    ActiveUser);
            }

            // Success only restarts updates and rebuilds the handler; no dialog is shown.
            Log.ForContext<BookedClosed>().Information("User paused ride using {bike} successfully.", SelectedBike);
            // Start view update:
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            return RequestHandlerFactory.Create(
                SelectedBike,
                IsConnectedDelegate,
                ConnectorFactory,
                Geolocation,
                ViewUpdateManager,
                SmartDevice,
                ViewService,
                BikesViewModel,
                ActiveUser);
        }
    }
}
