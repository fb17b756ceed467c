using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORTENIX.Model.User.Account;
using NORTENIX.Repository.Request;

namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// Requests that change something at the backend; each brings the bike it changes up to date.
    /// </summary>
    public interface IConnectorCommand
    {
        string SessionCookie { get; }

        Task<IAccount> DoLogin(string mail, string password, string deviceId);
        Task DoLogout();
        Task DoReserve(Bikes.Bike.BC.IBikeInfoMutable bike);
        Task DoCancelReservation(Bikes.Bike.BC.IBikeInfoMutable bike);

        /// <summary>
        /// Gets a fresh seed and the user key of the bike's lock.
        /// </summary>
        Task CalculateAuthKeys(Bikes.Bike.BluetoothLock.IBikeInfoMutable bike);

        Task DoBook(Bikes.Bike.BC.IBikeInfoMutable bike);

        /// <summary>
        /// Tells the backend the lock state and battery the phone read.
        /// </summary>
        Task UpdateLockingStateAsync(Bikes.Bike.BluetoothLock.IBikeInfoMutable bike);

        Task<BookingFinishedModel> DoReturn(Bikes.Bike.BC.IBikeInfoMutable bike, LocationDto location = null);
        Task DoSubmitFeedback(UserFeedbackDto userFeedback, Uri operatorUri);
        Task DoSubmitMiniSurvey(string surveyId, IDictionary<string, string> answers);
        Task OpenLockAsync(Bikes.Bike.CopriLock.IBikeInfoMutable bike);
        Task CloseLockAsync(Bikes.Bike.CopriLock.IBikeInfoMutable bike);
    }

    public class UserFeedbackDto
    {
        public string BikeId { get; set; }
        public bool IsBikeBroken { get; set; }
        public string Message { get; set; }
    }
}
