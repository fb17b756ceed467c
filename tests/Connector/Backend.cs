using System;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using NORTENIX.Model.Connector;
using Xunit;

namespace NORTENIX.Tests.Connector
{
    /// <summary>
    /// CopriServer as .ci/run starts it (COPRI_URI names another), reached through the connector
    /// that the app's ConnectorFactory makes. Its tests run one after the other, as they share the
    /// server's state.
    /// </summary>
    [CollectionDefinition("CopriServer")]
    public class Backend : ICollectionFixture<Backend>
    {
        public static readonly Uri Server = new Uri(Environment.GetEnvironmentVariable("COPRI_URI") ?? "https://localhost/APIjsonserver");
        public static readonly AppContextInfo Context = new AppContextInfo("MERCHANT_ID_PLACEHOLDER", "nortenix.tests", new Version(3, 0, 301));

        public const string Mail = "anna@rider.example";
        public const string Password = "Geheim123!";

        public Backend() => Barrel.ApplicationId = "NORTENIX.Tests";

        public static IConnector Connect(string sessionCookie = null, bool isConnected = true, TimeSpan expiresAfter = default)
            => ConnectorFactory.Create(isConnected, Server, Context, sessionCookie, Mail, expiresAfter);

        public static async Task<IConnector> LogIn(string mail = Mail, string password = Password)
            => Connect((await Connect().Command.DoLogin(mail, password, "test-device")).SessionCookie);

        /// <summary>The bike as the app shows it, of its lock kind.</summary>
        public static async Task<T> GetBike<T>(IConnector connector, string id) where T : class
        {
            var bike = (await connector.Query.GetBikesAndStationsAsync()).Response.Bikes.GetById(id);
            return (bike switch
            {
                NORTENIX.Model.Bike.BluetoothLock.BikeInfo bluetooth => new NORTENIX.Model.Bikes.Bike.BluetoothLock.BikeInfoMutable(bluetooth),
                NORTENIX.Model.Bike.CopriLock.BikeInfo copri => new NORTENIX.Model.Bikes.Bike.CopriLock.BikeInfoMutable(copri),
                _ => (object)new NORTENIX.Model.Bikes.Bike.BC.BikeInfoMutable(bike),
            }) as T;
        }
    }
}
