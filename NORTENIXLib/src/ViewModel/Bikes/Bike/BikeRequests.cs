/*
 * Runs a reservation or its cancellation through one shared sequence. The rider is asked first,
 * then the list is marked busy, its periodic updates are stopped, and the request is sent through
 * a connector chosen by the current connectivity. Any failure is shown, and finally the updates
 * are restarted and the list is freed. The two public methods differ only in the question,
 * activity text, error title and connector command they hand to RunAsync. The list's IsIdle and
 * ActionText are the shared state this sequence drives.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using NORTENIX.Model.Bikes.Bike.BC;
using NORTENIX.Model.Connector;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.View;

namespace NORTENIX.ViewModel.Bikes.Bike
{
    /// <summary>
    /// Reserving and cancelling, alike for bikes of every lock kind: asked first, the list busy
    /// and its updates stopped meanwhile, a failure shown.
    /// </summary>
    public static class BikeRequests
    {
        public static Task ReserveAsync(IBikeInfoMutable bike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, Func<IPollingUpdateTaskManager> viewUpdateManager, IViewService viewService, IBikesViewModel bikesViewModel)
            => RunAsync(bike, string.Format(AppResources.QuestionReserveBike, bike.GetFullDisplayName()), AppResources.ActivityTextReservingBike,
                AppResources.ExceptionTextReservationBikeFailedGeneral, connector => connector.Command.DoReserve(bike),
                isConnectedDelegate, connectorFactory, viewUpdateManager, viewService, bikesViewModel);

        public static Task CancelReservationAsync(IBikeInfoMutable bike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, Func<IPollingUpdateTaskManager> viewUpdateManager, IViewService viewService, IBikesViewModel bikesViewModel)
            => RunAsync(bike, string.Format(AppResources.QuestionCancelReservation, bike.GetFullDisplayName()), AppResources.ActivityTextCancelingReservation,
                "Fehler beim Aufheben der Reservierung!", connector => connector.Command.DoCancelReservation(bike),
                isConnectedDelegate, connectorFactory, viewUpdateManager, viewService, bikesViewModel);

        /// <summary>
        /// The request receives the connector, so each caller picks the backend command while
        /// RunAsync owns the dialogs, the busy state and the updater.
        /// </summary>
        private static async Task RunAsync(IBikeInfoMutable bike, string question, string activityText, string errorTitle, Func<IConnector, Task> request, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, Func<IPollingUpdateTaskManager> viewUpdateManager, IViewService viewService, IBikesViewModel bikesViewModel)
        {
            bikesViewModel.IsIdle = false;
            // A No answer leaves before the updater is stopped, so only IsIdle needs restoring.
            if (!await viewService.DisplayAlert(string.Empty, question, AppResources.QuestionAnswerYes, AppResources.QuestionAnswerNo))
            {
                bikesViewModel.IsIdle = true;
                return;
            }

            bikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // The updater is stopped before the request and restarted after it, so no periodic
            // update runs while the request is in flight.
            await viewUpdateManager().StopUpdatePeridically();
            bikesViewModel.ActionText = activityText;
            try
            {
                // isConnectedDelegate is read when the request is sent, so the connector matches
                // the connectivity of that moment, not of when the cell was built.
                await request(connectorFactory(isConnectedDelegate()));
            }
            catch (Exception exception)
            {
                bikesViewModel.ActionText = string.Empty;
                // A backend that cannot be reached is logged only as information and shown with
                // the connect-failure title and hint. Any other failure is logged as an error and
                // shown under the caller's title.
                if (exception is WebConnectFailureException)
                {
                    Log.ForContext(typeof(BikeRequests)).Information("Request for bike {Bike} failed (backend not reachable).", bike);
                    await viewService.DisplayAdvancedAlert(AppResources.MessageErrorConnectTitle, WebConnectFailureException.GetHintToPossibleExceptionsReasons, exception.Message, AppResources.MessageAnswerOk);
                }
                else
                {
                    Log.ForContext(typeof(BikeRequests)).Error("Request for bike {Bike} failed. {Exception}", bike, exception);
                    await viewService.DisplayAdvancedAlert(errorTitle, string.Empty, exception.Message, AppResources.MessageAnswerOk);
                }
            }

            // Reached both after success and after a caught failure, so in either case the updates
            // restart and the list becomes idle again.
            bikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await viewUpdateManager().StartUpdateAyncPeridically();
            bikesViewModel.ActionText = string.Empty;
            bikesViewModel.IsIdle = true;
        }
    }
}
