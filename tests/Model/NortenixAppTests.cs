/*
 * Model-level tests that start the app twice or more on one Phone, to check that saved settings
 * and login are read back and shape what the connector returns. A second test checks the log files
 * kept for a run of sessions. Both belong to the CopriServer collection, so xUnit does not run
 * them in parallel with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NORTENIX.Model;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Logging;
using NORTENIX.Model.Settings;
using NORTENIX.Model.User.Account;
using NORTENIX.Services;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.Settings;
using NORTENIX.Tests.BluetoothLock;
using NORTENIX.Tests.Connector;
using NORTENIX.Themes;
using Serilog;
using Serilog.Events;
using Xunit;
using static NORTENIX.Tests.Model.AppStart;

namespace NORTENIX.Tests.Model
{
    [Collection("CopriServer")]
    public class NortenixAppTests
    {
        [Fact]
        public async Task AnEmptyFolderGivesTheDefaultsAndASaveIsReadBack()
        {
            var phone = new Phone();
            // The phone's folder is new and empty, so this start sees no saved settings.
            var first = Start(phone);

            Assert.Equal(new Uri("https://localhost/APIjsonserver"), first.Uris.ActiveUri);
            Assert.Equal(LocksServicesContainerMutable.DefaultLocksservice, first.LocksServices.Active.GetType().FullName);
            Assert.False(first.ActiveUser.IsLoggedIn);
            // With no version recorded as shown, the what's-new page is due.
            Assert.True(first.WhatsNew.IsShowRequired);

            first.Polling = new PollingParameters(TimeSpan.FromSeconds(30), false);
            first.ExpiresAfter = TimeSpan.FromSeconds(7);
            first.MinimumLogEventLevel = LogEventLevel.Debug;
            first.FilterGroupSetting = new NORTENIX.ViewModel.Settings.GroupFilterSettings(new Dictionary<string, FilterState> { { "300101", FilterState.Off }, { "300103", FilterState.On } });
            first.GroupFilterMapPage = new NORTENIX.ViewModel.Map.GroupFilterMapPage(new Dictionary<string, FilterState> { { "300101", FilterState.On }, { "300103", FilterState.On } });
            first.SetWhatsNewWasShown();
            first.Save();
            // The login comes after Save, yet the next start still expects this mail, so the
            // account is expected to be persisted through the Store, not through Save.
            first.ActiveUser.Login(new Account("anna@rider.example", "cookie", new[] { "300103" }));

            var second = Start(phone);

            Assert.Equal(first.Polling, second.Polling);
            Assert.Equal(TimeSpan.FromSeconds(7), second.ExpiresAfter);
            Assert.Equal(LogEventLevel.Debug, second.MinimumLogEventLevel);
            Assert.Equal(FilterState.Off, second.FilterGroupSetting.First(x => x.Key == "300101").Value);
            Assert.False(second.WhatsNew.IsShowRequired);
            Assert.Equal("anna@rider.example", second.ActiveUser.Mail);
            // The group filters are chained: map page filter, then the rider's groups (only
            // 300103), then the settings filter (300101 off). Both the rider's groups and the
            // settings filter leave 300103, so that is the only group expected.
            Assert.Equal(new[] { "300103" }, second.FilterGroupSetting.DoFilter(second.ActiveUser.DoFilter(second.GroupFilterMapPage.DoFilter(null))));

            // The connector of a start shows the logged-in rider's groups only.
            second.FilterGroupSetting = new NORTENIX.ViewModel.Settings.GroupFilterSettings(new Dictionary<string, FilterState> { { "300101", FilterState.On }, { "300103", FilterState.On } });
            // Both groups are now on in the settings, so only the rider's group can limit the
            // stations seen by the next start.
            second.Save();
            var stations = (await Start(phone).GetConnector(true).Query.GetBikesAndStationsAsync()).Response.StationsAll;
            // Ids are sorted so the comparison does not depend on the backend's order.
            Assert.Equal(new[] { "2", "3" }, stations.Select(x => x.Id).OrderBy(x => x));
        }

        [Fact]
        public void LogFilesAreKeptPerSessionAndListed()
        {
            var phone = new Phone();
            var app = Start(phone);
            // Each pass changes the logging level, alternating between Information and Warning,
            // and the test expects each change to open a new log file. The Warning entry is
            // written in every session, whatever the level.
            for (int session = 0; session < 12; session++)
            {
                app.UpdateLoggingLevel(session % 2 == 0 ? LogEventLevel.Information : LogEventLevel.Warning);
                Log.Warning("Session {Session}", session);
            }

            // The files are listed before CloseAndFlush, because CloseAndFlush replaces Log.Logger
            // with a silent logger that has no files.
            var files = LoggerConfigurationHelper.GetLogFiles(Log.Logger).ToList();
            Log.CloseAndFlush();

            // Twelve sessions leave ten files, so the test expects only the ten newest to be kept.
            Assert.Equal(10, files.Count);
            Assert.All(files, file => Assert.StartsWith(phone.Folder, file));
            // The last file in the list is expected to be the newest one, holding the final
            // session's entry.
            Assert.Contains("Session 11", File.ReadAllText(files.Last()));
        }
    }
}
