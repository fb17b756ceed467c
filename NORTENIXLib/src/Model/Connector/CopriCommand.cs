/*
 * Sends the app's commands to the backend through one HTTPS client and keeps the local cache in
 * step. Login, logout and each bike request empty the cached queries once the backend has
 * answered. Bike requests also load the returned bike state into the view-side bike. A return that
 * brings survey questions stores the survey in the cache for a day, and sending the answers
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using NORTENIX.Model.State;
using NORTENIX.Model.User.Account;
using NORTENIX.Repository;
using NORTENIX.Repository.Request;
using NORTENIX.Repository.Response;

namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// The commands over the network. What a command changes makes the cached queries stale,
    /// so they are dropped.
    /// </summary>
    public class CopriCommand : IConnectorCommand
    {
        private readonly CopriCallsHttps m_oCopri;
        private readonly AppContextInfo m_oAppContextInfo;
        private readonly Action m_oClearCache;
        private readonly string m_oMiniSurveyKey;

        /// <param name="miniSurveyKey">Where the cache keeps the survey of the last return until it is answered.</param>
        public CopriCommand(CopriCallsHttps copri, AppContextInfo appContextInfo, Action clearCache, string miniSurveyKey)
        {
            m_oCopri = copri;
            m_oAppContextInfo = appContextInfo;
            // A null action becomes a no-op, so the calls below need no null check.
            m_oClearCache = clearCache ?? (() => { });
            m_oMiniSurveyKey = miniSurveyKey;
        }

        public string SessionCookie => m_oCopri.SessionCookie;

        public async Task<IAccount> DoLogin(string mail, string password, string deviceId)
        {
            var response = await m_oCopri.DoRequestAsync<AuthorizationResponse>("login", new Dictionary<string, object>
            {
                ["mail"] = mail,
                ["password"] = password,
                ["device"] = deviceId,
            });
            // Empties the cached queries of the session this command was built for, once the login
            // call has returned.
            m_oClearCache();
            return new Account(response.Mail, response.AuthCookie, response.UserGroups);
        }

        public async Task DoLogout()
        {
            await m_oCopri.DoRequestAsync<ResponseBase>("logout");
            m_oClearCache();
        }

        private async Task<BikesReservedOccupiedResponse> DoBikeRequestAsync(string request, Bikes.Bike.BC.IBikeInfoMutable bike, IDictionary<string, object> parameters = null)
        {
            // Copies the caller's parameters into a new dictionary and sets the bike id last, so
            // any bike entry in the parameters is overwritten.
            var body = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>()) { ["bike"] = bike.Id };
            var response = await m_oCopri.DoRequestAsync<BikesReservedOccupiedResponse>(request, body);
            // Runs only after the request returns; if the request throws, the cache stays as it
            // was.
            m_oClearCache();
            if (response.Bike != null)
            {
                IStateInfo state = response.Bike.GetState();
                // Loads the backend's state into the bike's own mutable state, so holders of the
                // bike see the change; with no bike in the response, the state is left untouched.
                bike.State.Load(state.Value, state.From, state.MailAddress, state.Code);
            }
            return response;
        }

        public Task DoReserve(Bikes.Bike.BC.IBikeInfoMutable bike) => DoBikeRequestAsync("reserve", bike);

        public Task DoCancelReservation(Bikes.Bike.BC.IBikeInfoMutable bike) => DoBikeRequestAsync("cancel", bike);

        public async Task CalculateAuthKeys(Bikes.Bike.BluetoothLock.IBikeInfoMutable bike)
        {
            var response = await m_oCopri.DoRequestAsync<AuthKeysResponse>("keys", new Dictionary<string, object> { ["bike"] = bike.Id });
            // Both keys arrive as hex text; if the seed fails to convert, neither key changes, and
            // if the user key fails, the new seed is already set.
            bike.LockInfo.Seed = Convert.FromHexString(response.Seed);
            bike.LockInfo.UserKey = Convert.FromHexString(response.UserKey);
        }

        public Task DoBook(Bikes.Bike.BC.IBikeInfoMutable bike) => DoBikeRequestAsync("book", bike);

        public Task UpdateLockingStateAsync(Bikes.Bike.BluetoothLock.IBikeInfoMutable bike)
        {
            // The state goes as text, and the battery is added only when known, so NaN is never
            // sent.
            var parameters = new Dictionary<string, object> { ["lock_state"] = bike.LockInfo.State.GetLockStateText() };
            if (!double.IsNaN(bike.LockInfo.BatteryPercentage))
            {
                parameters["battery"] = bike.LockInfo.BatteryPercentage;
            }
            return DoBikeRequestAsync("lock_state", bike, parameters);
        }

        public async Task<BookingFinishedModel> DoReturn(Bikes.Bike.BC.IBikeInfoMutable bike, LocationDto location = null)
        {
            // Without a location, only the bike id is sent; the age goes in seconds, so an age of
            // 1.5 minutes becomes 90.
            var parameters = location == null ? null : new Dictionary<string, object>
            {
                ["latitude"] = location.Latitude,
                ["longitude"] = location.Longitude,
                ["accuracy"] = location.Accuracy,
                ["age"] = location.Age.TotalSeconds,
            };
            var response = await DoBikeRequestAsync("return", bike, parameters);
            var finished = new BookingFinishedModel { Co2Saving = response.Co2Saving, MiniSurvey = response.MiniSurvey.GetMiniSurvey() };
            if (finished.MiniSurvey.Questions.Count > 0)
            {
                // Stored for one day under the survey query's cache key; a survey without
                // questions is not stored.
                Barrel.Current.Add(m_oMiniSurveyKey, finished.MiniSurvey, TimeSpan.FromDays(1));
            }
            return finished;
        }

        public async Task DoSubmitFeedback(UserFeedbackDto userFeedback, Uri operatorUri)
        {
            // Feedback goes to the bike's operator, which may run another backend.
            var copri = operatorUri == null ? m_oCopri : new CopriCallsHttps(operatorUri, m_oAppContextInfo, SessionCookie);
            // A null message is sent as empty text.
            await copri.DoRequestAsync<ResponseBase>("feedback", new Dictionary<string, object>
            {
                ["bike"] = userFeedback.BikeId,
                ["is_bike_broken"] = userFeedback.IsBikeBroken,
                ["message"] = userFeedback.Message ?? string.Empty,
            });
        }

        public async Task DoSubmitMiniSurvey(string surveyId, IDictionary<string, string> answers)
        {
            await m_oCopri.DoRequestAsync<ResponseBase>("survey", new Dictionary<string, object>
            {
                ["survey"] = surveyId,
                ["answers"] = answers.ToDictionary(x => x.Key, x => x.Value),
            });
            // Removed only after the send returns; if the request throws, the survey stays cached.
            Barrel.Current.Empty(m_oMiniSurveyKey);
        }

        public async Task OpenLockAsync(Bikes.Bike.CopriLock.IBikeInfoMutable bike)
        {
            var response = await DoBikeRequestAsync("copri_open", bike);
            // The lock state comes from the backend's answer rather than being assumed open.
            bike.LockInfo.State = response.Bike.GetCopriLockState();
        }

        public async Task CloseLockAsync(Bikes.Bike.CopriLock.IBikeInfoMutable bike)
        {
            var response = await DoBikeRequestAsync("copri_close", bike);
            bike.LockInfo.State = response.Bike.GetCopriLockState();
        }
    }
}
