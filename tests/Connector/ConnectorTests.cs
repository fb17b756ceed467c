/*
 * Runs the connector against the live CopriServer, in the collection that Backend defines, so
 * these tests run one after another over the server's shared state. Most tests log in as the
 * Backend rider, fetch a bike that Backend.GetBike wraps as the app's mutable bike of its lock
 * kind, and send commands that update that object in place, which the asserts then read. The
 * queries here report failures in the result's Exception, while the commands throw them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.State;
using NORTENIX.Repository.Exception;
using NORTENIX.Repository.Request;
using NORTENIX.Tests.BluetoothLock;
using Xunit;
using BC = NORTENIX.Model.Bikes.Bike.BC;
using Bluetooth = NORTENIX.Model.Bikes.Bike.BluetoothLock;
using Copri = NORTENIX.Model.Bikes.Bike.CopriLock;

namespace NORTENIX.Tests.Connector
{
    [Collection("CopriServer")]
    public class ConnectorTests
    {
        /// <summary>
        /// Builds a return position with accuracy 5 for the given coordinates.
        /// </summary>
        private static LocationDto At(double latitude, double longitude) => new LocationDto.Builder { Latitude = latitude, Longitude = longitude, Accuracy = 5 }.Build();

        [Fact]
        public async Task LogInAndOut()
        {
            await Assert.ThrowsAsync<InvalidAuthorizationResponseException>(() => Backend.Connect().Command.DoLogin(Backend.Mail, "wrong", "test-device"));

            // Logging in needs no session cookie; the account's cookie then opens an authenticated
            // connector.
            var account = await Backend.Connect().Command.DoLogin(Backend.Mail, Backend.Password, "test-device");
            Assert.Equal(Backend.Mail, account.Mail);
            Assert.Equal(new[] { "300101", "300103" }, account.Group);
            var connector = Backend.Connect(account.SessionCookie);
            Assert.Null((await connector.Query.GetBikesOccupiedAsync()).Exception);

            await connector.Command.DoLogout();

            // After logout the same cookie is refused, reported as AuthcookieNotDefinedException
            // in the query result.
            Assert.IsType<AuthcookieNotDefinedException>((await Backend.Connect(account.SessionCookie).Query.GetBikesOccupiedAsync()).Exception);
        }

        [Fact]
        public async Task StationsAndBikesShowTheFilteredGroups()
        {
            var all = (await Backend.Connect().Query.GetBikesAndStationsAsync()).Response;
            // FilteredConnectorFactory wraps a plain connector and keeps only what belongs to the
            // given groups, here 300103; the ids are sorted so server order does not matter.
            var city = (await FilteredConnectorFactory.Create(new[] { "300103" }, Backend.Connect()).Query.GetBikesAndStationsAsync()).Response;

            Assert.Equal(3, all.StationsAll.Count);
            Assert.Equal(new[] { "2", "3" }, city.StationsAll.Select(x => x.Id).OrderBy(x => x));
            Assert.Contains(all.Bikes, x => x.Id == "1001");
            Assert.DoesNotContain(city.Bikes, x => x.Id == "1001");
            Assert.All(city.Bikes, x => Assert.Contains("300103", x.Group));
            Assert.Equal("Radverleih Nord", all.StationsAll.GetById("1").OperatorData.Name);
        }

        [Fact]
        public async Task AReservationIsTheRidersUntilCancelled()
        {
            var connector = await Backend.LogIn();
            var bike = await Backend.GetBike<BC.IBikeInfoMutable>(connector, "1201");

            // DoReserve and DoCancelReservation change bike.State in place, and the occupied list
            // follows.
            await connector.Command.DoReserve(bike);

            Assert.Equal(InUseStateEnum.Reserved, bike.State.Value);
            Assert.True(bike.State.RemainingTime > TimeSpan.FromMinutes(14));
            Assert.Contains((await connector.Query.GetBikesOccupiedAsync()).Response, x => x.Id == "1201");

            await connector.Command.DoCancelReservation(bike);

            Assert.Equal(InUseStateEnum.Disposable, bike.State.Value);
            Assert.DoesNotContain((await connector.Query.GetBikesOccupiedAsync()).Response, x => x.Id == "1201");
        }

        [Fact]
        public async Task ABluetoothBikeIsBookedAndReturnedAtAStation()
        {
            var connector = await Backend.LogIn();
            var bike = await Backend.GetBike<Bluetooth.IBikeInfoMutable>(connector, "1001");
            await connector.Command.DoReserve(bike);

            // Each CalculateAuthKeys call fetches a new 16-byte seed; the user key must equal the
            // one the simulated data holds for lock 2001.
            await connector.Command.CalculateAuthKeys(bike);
            var seed = bike.LockInfo.Seed;
            await connector.Command.CalculateAuthKeys(bike);

            Assert.Equal(16, bike.LockInfo.Seed.Length);
            Assert.NotEqual(seed, bike.LockInfo.Seed);
            Assert.Equal(SimulatedLocks.Auth(2001).K_u, bike.LockInfo.UserKey);

            await connector.Command.DoBook(bike);
            // The local lock state and battery level are set first and then sent with
            // UpdateLockingStateAsync; the occupied list read back must show 60.
            bike.LockInfo.State = LockingState.Closed;
            bike.LockInfo.BatteryPercentage = 60;
            await connector.Command.UpdateLockingStateAsync(bike);
            Assert.Equal(InUseStateEnum.Booked, bike.State.Value);
            Assert.Equal(60, ((BikeInfo)(await connector.Query.GetBikesOccupiedAsync()).Response.GetById("1001")).LockInfo.BatteryPercentage);

            // The accepted return point lies 0.0059° of latitude north of this one, about 0.0059 ×
            // 111 km ≈ 655 m, inside the 600 to 700 the exception must report for station 1.
            // Without a position the return fails with NoGPSDataException.
            var away = await Assert.ThrowsAsync<NotAtStationException>(() => connector.Command.DoReturn(bike, At(47.99, 7.8151)));
            Assert.Equal("1", away.StationNr);
            Assert.InRange(away.Distance, 600, 700);
            await Assert.ThrowsAsync<NoGPSDataException>(() => connector.Command.DoReturn(bike));

            var finished = await connector.Command.DoReturn(bike, At(47.9959, 7.8151));

            Assert.Equal(InUseStateEnum.Disposable, bike.State.Value);
            Assert.False(string.IsNullOrEmpty(finished.Co2Saving));
            Assert.NotEmpty(finished.MiniSurvey.Questions);
            // Answers each question with its first possible answer, or with free text where none
            // is offered; a second submission of the same survey is refused with
            // ResponseException.
            var answers = finished.MiniSurvey.Questions.ToDictionary(x => x.Key, x => x.Value.PossibleAnswers.Keys.FirstOrDefault() ?? "Alles gut");
            await connector.Command.DoSubmitMiniSurvey(finished.MiniSurvey.Id, answers);
            await Assert.ThrowsAsync<ResponseException>(() => connector.Command.DoSubmitMiniSurvey(finished.MiniSurvey.Id, answers));
            await connector.Command.DoSubmitFeedback(new UserFeedbackDto { BikeId = "1001", IsBikeBroken = true, Message = "Klingel fehlt" }, bike.OperatorUri);
        }

        [Fact]
        public async Task TheBackendOpensAndClosesACopriLock()
        {
            var connector = await Backend.LogIn();
            var bike = await Backend.GetBike<Copri.IBikeInfoMutable>(connector, "1101");
            var blocked = await Backend.GetBike<Copri.IBikeInfoMutable>(connector, "1102");
            // Both copri bikes are booked without a reservation; the server moves their locks.
            await connector.Command.DoBook(bike);
            await connector.Command.DoBook(blocked);

            await connector.Command.OpenLockAsync(bike);
            Assert.Equal(Copri.LockingState.Open, bike.LockInfo.State);
            // Returning while the lock is open is refused with ReturnBikeException; after
            // CloseLockAsync the return goes through.
            await Assert.ThrowsAsync<ReturnBikeException>(() => connector.Command.DoReturn(bike));
            await connector.Command.CloseLockAsync(bike);
            Assert.Equal(Copri.LockingState.Closed, bike.LockInfo.State);
            await connector.Command.DoReturn(bike);

            // Bike 1102's lock fails to open; the exception carries the lock state, which stays
            // Closed, and the bike can still be returned.
            var exception = await Assert.ThrowsAsync<Services.CopriLock.Exception.CouldntOpenBoldIsBlockedException>(() => connector.Command.OpenLockAsync(blocked));
            Assert.Equal(Copri.LockingState.Closed, exception.State);
            await connector.Command.DoReturn(blocked);
            Assert.Equal(InUseStateEnum.Disposable, bike.State.Value);
        }

        [Fact]
        public async Task WithoutTheBackendTheCacheAnswers()
        {
            // The online call comes first; the offline connector is then expected to answer with
            // the same station ids and bike count.
            var online = await Backend.Connect().Query.GetBikesAndStationsAsync();

            var offline = Backend.Connect(isConnected: false);
            var cached = await offline.Query.GetBikesAndStationsAsync();
            // A server address that cannot be reached: the query reports
            // WebConnectFailureException in its result instead of throwing.
            var unreachable = await ConnectorFactory.Create(true, new Uri("https://localhost:1/APIjsonserver"), Backend.Context, null, null, TimeSpan.Zero).Query.GetBikesAndStationsAsync();

            Assert.Equal(online.Response.StationsAll.Select(x => x.Id), cached.Response.StationsAll.Select(x => x.Id));
            Assert.Equal(online.Response.Bikes.Count, cached.Response.Bikes.Count);
            Assert.False(offline.IsConnected);
            Assert.IsType<WebConnectFailureException>(unreachable.Exception);
            // Offline, a command throws WebConnectFailureException even for a null bike.
            await Assert.ThrowsAsync<WebConnectFailureException>(() => offline.Command.DoReserve(null));
        }
    }
}
