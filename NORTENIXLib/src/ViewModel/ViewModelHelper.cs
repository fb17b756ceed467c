using System;
using System.Net.Http;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Serilog;
using NORTENIX.Model.Device;
using NORTENIX.Model.Station;
using NORTENIX.Repository.Exception;
using Xamarin.Forms;

namespace NORTENIX.ViewModel
{
    public static class ViewModelHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// How long a site page is kept when site caching is on.
        /// </summary>
        private static readonly TimeSpan SiteCacheExpiry = TimeSpan.FromDays(1);

        /// <summary>
        /// The page at url; with caching on it is kept and, when the host can't be reached, the
        /// kept page is shown.
        /// </summary>
        public static async Task<string> GetSource(string url, bool isSiteCachingOn)
        {
            try
            {
                string page = await Client.GetStringAsync(url);
                if (isSiteCachingOn)
                {
                    Barrel.Current.Add(url, page, SiteCacheExpiry);
                }
                return page;
            }
            catch (Exception exception)
            {
                Log.ForContext(typeof(ViewModelHelper)).Information("Getting page {Url} failed. {Exception}", url, exception);
                string cached = isSiteCachingOn ? Barrel.Current.Get<string>(url) : null;
                return cached ?? FromBody($"Die Seite kann nicht geladen werden. {exception.Message}");
            }
        }

        /// <summary>
        /// A whole HTML page around the body.
        /// </summary>
        public static string FromBody(string body) => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body>{body}</body></html>";

        /// <summary>
        /// Links tapped in a page shown in the app open in the external browser.
        /// </summary>
        public static void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            e.Cancel = true;
            DependencyService.Get<IExternalBrowserService>()?.OpenUrl(e.Url);
        }

        public static string GetStationName(IStation station) => string.IsNullOrEmpty(station?.StationName) ? station?.Id ?? string.Empty : station.StationName;

        /// <summary>
        /// A short text of what went wrong; the whole message when verbose.
        /// </summary>
        public static string GetShortErrorInfoText(Exception exception, bool isReportLevelVerbose)
        {
            if (isReportLevelVerbose)
            {
                return exception.Message;
            }
            return exception is WebConnectFailureException ? "Verbindungsfehler." : "Fehler.";
        }

        /// <summary>
        /// The bike's description and id, e.g. "Stadtrad, Nr. 1001".
        /// </summary>
        public static string GetFullDisplayName(this Model.Bikes.Bike.BC.IBikeInfoMutable bike)
            => string.IsNullOrEmpty(bike.Description) ? $"Rad Nr. {bike.Id}" : $"{bike.Description}, Nr. {bike.Id}";
    }
}
