/*
 * Covers the remaining pages, each built directly from app state returned by Start(phone) or from
 * backend data. Commands run as the page's buttons would run them. Results are read from
 * TestViewService's records and from settings reread by a second Start on the same phone.
 * Asynchronous commands are awaited through Eventually until the expected page or alert appears.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NORTENIX.Model;
using NORTENIX.Model.Operator;
using NORTENIX.Model.Station;
using NORTENIX.MultilingualResources;
using NORTENIX.Tests.Connector;
using NORTENIX.Tests.Model;
using NORTENIX.View;
using NORTENIX.ViewModel.Contact;
using NORTENIX.ViewModel.FindBike;
using NORTENIX.ViewModel.Info;
using NORTENIX.ViewModel.Info.BikeInfo;
using NORTENIX.ViewModel.Settings;
using NORTENIX.ViewModel.WhatsNew;
using Xamarin.Forms;
using Xunit;
using static NORTENIX.Tests.Model.AppStart;

namespace NORTENIX.Tests.ViewModel
{
    /// <summary>
    /// What's new, settings, find bike, the site pages, contact and bike info, driven as their
    /// pages drive them.
    /// </summary>
    [Collection("CopriServer")]
    public class PagesTests
    {
        private readonly TestViewService view = new TestViewService();
        private readonly Phone phone = new Phone();

        [Fact]
        public void WhatsNewIsShownOnce()
        {
            var app = Start(phone);
            // On a first start, what's new must be shown and the changed terms flag is set.
            Assert.True(app.WhatsNew.IsShowRequired);
            bool isMainShown = false;
            var whatsNew = new WhatsNewViewModel(app.AppVersion, app.WhatsNew.WhatsNewText, app.WhatsNew.IsShowAgbRequired, () => isMainShown = true, view);

            Assert.True(whatsNew.IsAgbChangedVisible);
            // Tapping the terms link opens InfoPage, which is the only page recorded. OK then
            // calls the callback that shows the main page.
            whatsNew.OnShowAgbTapped.Execute(null);
            whatsNew.OnOk.Execute(null);
            // The callback marks what's new as shown and saves. Without Save, the next Start would
            // still require showing it.
            whatsNew.OnDisappearing(() => { app.SetWhatsNewWasShown(); app.Save(); });

            Assert.True(isMainShown);
            Assert.Equal(new object[] { ViewTypes.InfoPage }, view.Pages);
            Assert.False(Start(phone).WhatsNew.IsShowRequired);
        }

        [Fact]
        public void SettingsFiltersAreSavedAndReadBack()
        {
            var app = Start(phone);
            var filters = new SettingsBikeFilterViewModel(app.FilterGroupSetting, app.ActiveUser.Group);
            Assert.Equal(new[] { AppResources.MarkingCargoBike, AppResources.MarkingCityBike }, filters.Select(x => x.Text));
            // Both group filters start enabled and activated, listed as cargo then city.
            Assert.All(filters, x => Assert.True(x.IsEnabled && x.IsActivated));

            filters.First(x => x.Key == "300101").IsActivated = false;
            // The switched-off filter only takes effect once a new GroupFilterSettings is built
            // from FilterCollection and saved.
            app.FilterGroupSetting = new GroupFilterSettings(filters.FilterCollection);
            app.Save();

            var saved = new SettingsBikeFilterViewModel(Start(phone).FilterGroupSetting, app.ActiveUser.Group);
            // Read back on a fresh start, the first filter is Off and the second On, matching the
            // change made above.
            Assert.Equal(new[] { FilterState.Off, FilterState.On }, saved.Select(x => x.State));
        }

        [Fact]
        public async Task ABikeIsFoundByItsNumber()
        {
            var app = Start(phone);
            var find = new FindBikePageViewModel(app, view);
            Assert.False(find.IsSelectBikeEnabled);

            // Any bike known to the backend serves as the search target. Its station is what
            // selection should pick.
            var bike = (await app.GetConnector(true).Query.GetBikesAndStationsAsync()).Response.Bikes.First();
            // The number is padded with spaces, and the test expects the search to still find the
            // bike.
            find.BikeIdUserInput = $" {bike.Id} ";
            find.OnSelectBikeRequest.Execute(null);
            await Eventually.True(() => view.Pages.Count == 1);
            Assert.Equal(bike.StationId, app.SelectedStation.Id);
            Assert.Equal(ViewTypes.BikesAtStation, view.Pages[0]);

            find.BikeIdUserInput = "9999";
            find.OnSelectBikeRequest.Execute(null);
            await Eventually.True(() => view.Alerts.Count == 1);
            // TestViewService joins title and message with one space, so the expected text is
            // built the same way from both resources.
            Assert.Equal($"{AppResources.MessageErrorSelectBikeTitle} {string.Format(AppResources.MessageErrorSelectBikeNoBikeFound, "9999")}", view.Alerts[0]);
            // A failed search adds an alert but no page.
            Assert.Single(view.Pages);
        }

        [Fact]
        public async Task FeesAndInfoPagesShowTheSitePages()
        {
            // The resource paths for the site pages come from the general data of a
            // bikes-and-stations query.
            var urls = (await Backend.Connect().Query.GetBikesAndStationsAsync()).GeneralData.ResourceUrls;
            var fees = new FeesAndBikesPageViewModel(Backend.Server.Host, urls.FeesResourcePath, urls.BikesResourcePath, false);
            var info = new InfoPageViewModel(Backend.Server.Host, urls.AgbResourcePath, urls.PrivacyResourcePath, urls.ImpressResourcePath, false, name => string.Empty);

            fees.OnAppearing();
            info.OnAppearing();
            // OnAppearing loads the pages asynchronously. The test waits for the fees bikes text
            // and the info impressum.
            await Eventually.True(() => fees.TypesOfBikesText != null && info.InfoImpressum != null);

            // Each loaded page begins with the same HTML doctype and German language tag.
            Assert.All(new[] { fees.RentBikeText, fees.TypesOfBikesText, info.InfoAgb, info.InfoPrivacy, info.InfoImpressum },
                page => Assert.StartsWith("<!DOCTYPE html>\n<html lang=\"de\">", page.Html));
            Assert.Contains("Allgemeine Geschäftsbedingungen", info.InfoAgb.Html);
        }

        [Fact]
        public async Task TheContactPageWritesAMailWithTheLogAndCalls()
        {
            var log = Path.Combine(phone.Folder, "log.txt");
            // The log file is written into the phone folder. The contact page gets its path
            // through the delegate.
            File.WriteAllText(log, "Protokoll");
            bool isRated = false;
            var contact = new ContactPageViewModel(Backend.Server, Xamarin.Essentials.AppInfo.Name, () => log, () => isRated = true, view);
            await contact.OnAppearing(new Station("1", new[] { "300101" }, null, "Am Marktplatz", new OperatorData("Radverleih Nord", "kontakt@radverleih-nord.example", "+49 000 1111111", "Mo–Fr 9–17 Uhr")));

            Assert.True(contact.IsOperatorInfoAvaliable);
            Assert.Equal("kontakt@radverleih-nord.example", contact.MailAddressText);
            Assert.True(contact.OnMailRequest.CanExecute(null) && contact.OnPhoneRequest.CanExecute(null));

            // A mail about the app, with the log attached.
            view.Answer = message => message == AppResources.QuestionSupportmailAttachment;
            await contact.DoSendMail();
            await contact.DoPhoneCall();
            contact.OnRateRequest.Execute(null);
            contact.OnSelectStationRequest.Execute(null);

            // Across mail, call, rate and select station, exactly two dialogs were shown.
            Assert.Equal(2, view.Alerts.Count);
            Assert.True(isRated);
            // Selecting a station pushes the select-station page.
            Assert.Equal(new object[] { ViewTypes.SelectStationPage }, view.Pages);
            Assert.Contains("NORTENIX", contact.LikeNortenixApp.Spans.Single().Text);
        }

        [Fact]
        public void BikeInfoClosesToTheMap()
        {
            // Images are resolved by file name, so every item must carry an image, a title and a
            // description.
            var items = new BikeInfoViewModel(name => ImageSource.FromFile(name), view).CarouselItems;

            Assert.All(items, x => Assert.True(x.IsImageVisble && x.Title.Length > 0 && x.DescriptionText.Length > 0));
            // Of the five carousel items, only the last shows a close button. Its progress value
            // is 1.0.
            Assert.Equal(new[] { false, false, false, false, true }, items.Select(x => x.IsCloseVisible));
            Assert.Equal(1.0, items.Last().ProgressValue);

            items.Last().OnCloseRequest.Execute(null);
            // Closing navigates by route string back to the map.
            Assert.Equal(new object[] { "//MapPage" }, view.Pages);
        }
    }
}
