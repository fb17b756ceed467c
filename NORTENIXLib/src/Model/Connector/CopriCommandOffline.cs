/*
 * Answers every backend command while not connected, without sending anything. Each command
 * returns a task that faults with a WebConnectFailureException. The only state kept is the session
 * cookie given at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORTENIX.Model.User.Account;
using NORTENIX.Repository.Exception;
using NORTENIX.Repository.Request;

namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// The commands while not connected: none can be done.
    /// </summary>
    public class CopriCommandOffline : IConnectorCommand
    {
        /// <summary>
        /// A null cookie is kept as the empty string, so SessionCookie is never null.
        /// </summary>
        public CopriCommandOffline(string sessionCookie) => SessionCookie = sessionCookie ?? string.Empty;

        public string SessionCookie { get; }

        /// <summary>
        /// Each call builds a new task that has already faulted, so every caller gets its own
        /// exception.
        /// </summary>
        private static Task Fail() => Task.FromException(new WebConnectFailureException("Keine Verbindung zum Internet.", null));

        public async Task<IAccount> DoLogin(string mail, string password, string deviceId)
        {
            // Awaiting the faulted task rethrows its exception, so the return below is never
            // reached; it is there only because the method must return an account.
            await Fail();
            return null;
        }

        /// <summary>
        /// Commands without a result hand back the faulted task itself, so the exception surfaces
        /// only when the caller awaits it.
        /// </summary>
        public Task DoLogout() => Fail();
        public Task DoReserve(Bikes.Bike.BC.IBikeInfoMutable bike) => Fail();
        public Task DoCancelReservation(Bikes.Bike.BC.IBikeInfoMutable bike) => Fail();
        public Task CalculateAuthKeys(Bikes.Bike.BluetoothLock.IBikeInfoMutable bike) => Fail();
        public Task DoBook(Bikes.Bike.BC.IBikeInfoMutable bike) => Fail();
        public Task UpdateLockingStateAsync(Bikes.Bike.BluetoothLock.IBikeInfoMutable bike) => Fail();

        public async Task<BookingFinishedModel> DoReturn(Bikes.Bike.BC.IBikeInfoMutable bike, LocationDto location = null)
        {
            // As in DoLogin, this throws before any model is returned.
            await Fail();
            return null;
        }

        public Task DoSubmitFeedback(UserFeedbackDto userFeedback, Uri operatorUri) => Fail();
        public Task DoSubmitMiniSurvey(string surveyId, IDictionary<string, string> answers) => Fail();
        public Task OpenLockAsync(Bikes.Bike.CopriLock.IBikeInfoMutable bike) => Fail();
        public Task CloseLockAsync(Bikes.Bike.CopriLock.IBikeInfoMutable bike) => Fail();
    }
}
