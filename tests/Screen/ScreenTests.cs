/*
 * Runs the built app end to end: each Phone.Run starts a new process with the phone's home folder,
 * types the given commands, and returns everything the text screen printed. xUnit creates a new
 * instance for each test, so each test gets a fresh phone. Later runs in the same test reuse its
 * home folder, so settings, the shown what's-new state and the login carry over as across a
 * restart. Last cuts the output at the final prompt, so assertions on it see only the screen after
 * the last command. The checks match the screen texts shown in German.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace NORTENIX.Tests.Screen
{
    /// <summary>
    /// The rider's jobs as they are done on the screen, each in the app started afresh.
    /// </summary>
    [Collection("CopriServer")]
    public class ScreenTests
    {
        /// <summary>
        /// One string holds several commands separated by newlines. Run joins its arguments with
        /// newlines, so this string is passed as one argument yet typed as five commands. The
        /// sequence opens the login page, types mail and password, taps the button and dismisses
        /// the alert that follows.
        /// </summary>
        private const string Login = "go Anmelden\nenter EMailEntry anna@rider.example\nenter PasswordEntry Geheim123!\ntap Anmelden\nanswer OK";

        /// <summary>
        /// A new Phone per test means each test starts with an empty home folder.
        /// </summary>
        private readonly Phone phone = new Phone();

        /// <summary>The screen after the last command.</summary>
        private static string Last(string screen) => screen.Substring(screen.LastIndexOf("\n> "));

        [Fact]
        public void WhatsNewIsShownOnceThenTheMap()
        {
            // On a fresh phone the what's-new page comes first, and tapping OK leads to the map
            // with its pins.
            var first = phone.Run("tap OK");
            Assert.StartsWith("=== WhatsNewPage ===", first.TrimStart());
            Assert.Contains("pin 1:", Last(first));

            // The second run on the same phone skips the what's-new page, because the first run
            // recorded it as shown.
            Assert.StartsWith("=== Karte ===", phone.Run().TrimStart());
        }

        [Fact]
        public void EveryMenuEntryOpens()
        {
            // Visits each menu page in turn. The carousel is swiped four times before it is
            // closed, and the login is done before the pages that are entered only after it.
            var screen = phone.Run("tap OK", "go Einstellungen", "go Tarife und Räder", "tap Räder", "go Kontakt und Feedback", "go Über die App", "tap Datenschutz", "tap Impressum", "go BikeInfoCarouselPage", "swipe", "swipe", "swipe", "swipe", "tap Schließen", Login, "go Rad suchen", "go Meine Räder", "go Konto");

            foreach (var page in new[] { "Einstellungen", "Tarife", "Räder", "Kontakt", "App", "Datenschutz", "Impressum", "Anmelden", "Rad suchen", "Meine Räder", "Konto" })
                Assert.Contains($"=== {page} ===", screen);
            Assert.Contains("Rad finden", screen);
            Assert.Contains("[Progress 100 %]", screen);
            // Closing the carousel must land directly on the map.
            Assert.Contains("> tap Schließen\n=== Karte ===", screen);
            Assert.Contains("Version 3.0.301", screen);
        }

        [Fact]
        public void TheCityToggleShowsCityStationsAndATappedStationItsBikes()
        {
            // The city toggle brings the city stations onto the map, and pin 2 opens one of them.
            var screen = phone.Run("tap OK", "tap Stadtrad", "pin 2");

            Assert.Contains("pin 2:", screen);
            Assert.Contains("=== Bahnhof Nord ===", Last(screen));
            Assert.Contains("Stadtrad Anton", Last(screen));
        }

        [Fact]
        public void TheBackdoorTapsAStationOnTheMapOnly()
        {
            // On the map the backdoor opens station 1's page.
            var screen = phone.Run("tap OK", "invoke DoTapPage 1");
            Assert.Contains("=== Am Marktplatz ===", Last(screen));

            // In the second run the what's-new page is already done, so no OK is needed. On the
            // settings page the same backdoor must leave the page as it is.
            screen = phone.Run("go Einstellungen", "invoke DoTapPage 1");
            Assert.Contains("=== Einstellungen ===", Last(screen));
        }

        [Fact]
        public void ABluetoothBikeIsReservedBookedClosedOpenedAndReturned()
        {
            // A wrong password is tried first and its error is dismissed, and then the right one
            // is entered. The bike is then reserved, its lock found and booked, closed, opened and
            // closed again, and returned, with each question confirmed. The final OK leaves the
            // feedback page.
            var screen = phone.Run("tap OK", "go Anmelden", "enter EMailEntry anna@rider.example", "enter PasswordEntry falsch", "tap Anmelden", "answer OK",
                "enter PasswordEntry Geheim123!", "tap Anmelden", "answer OK", "pin 1",
                "item 1 tap Rad reservieren", "answer Ja", "item 1 tap Schloss suchen", "answer Ja", "item 1 tap Schloss schließen",
                "item 1 tap Schloss öffnen", "item 1 tap Schloss schließen", "item 1 tap Rad zurückgeben", "answer Ja", "answer OK", "tap OK");

            Assert.Contains("E-Mail-Adresse oder Passwort ist falsch", screen);
            Assert.Contains("Schloss gefunden. Lastenrad Emma, Nr. 1001 jetzt mieten und Schloss öffnen?", screen);
            Assert.Contains("Fahrrad erfolgreich zurückgegeben!", screen);
            Assert.Contains("=== Ihre Meinung zählt ===", screen);
            // \s+ allows for the padding between the columns of the bike list.
            Assert.Matches(new Regex(@"1\. Lastenrad Emma\s+1001\s+Frei\."), Last(screen));
        }
    
        [Fact]
        public void ACopriLockBikeIsBookedClosedOpenedAndReturned()
        {
            // Unlike the Bluetooth bike, this one is booked with its lock opened in a single step
            // after the reservation.
            var screen = phone.Run("tap OK", Login, "pin 1", "item 3 tap Rad reservieren", "answer Ja", "item 3 tap Mieten und Schloss öffnen",
                "item 3 tap Schloss schließen", "item 3 tap Schloss öffnen", "item 3 tap Schloss schließen", "item 3 tap Rad zurückgeben", "answer Ja", "answer OK", "tap OK");

            Assert.Contains("Lastenrad Hanna, Nr. 1101 jetzt zurückgeben?", screen);
            Assert.Contains("Fahrrad erfolgreich zurückgegeben!", screen);
            Assert.Matches(new Regex(@"3\. Lastenrad Hanna\s+1101\s+Frei\."), Last(screen));
        }

        [Fact]
        public void AClassicBikeIsReservedWithItsCodeShownInMyBikesAndCancelled()
        {
            // The classic bike is at station 2, which the city toggle puts on the map. After it is
            // reserved, the My Bikes page shows its code and the time left.
            var screen = phone.Run("tap OK", Login, "tap Stadtrad", "pin 2", "item 3 tap Rad reservieren", "answer Ja", "go Meine Räder");

            Assert.Contains("Code 4711, reserviert, noch 15 Min.", Last(screen));
            // The second run keeps the login and the reservation from the first, so the
            // reservation can be cancelled there, which empties the list.
            screen = phone.Run("go Meine Räder", "item 1 tap Reservierung aufheben", "answer Ja");
            Assert.Contains("Keine Räder reserviert oder gemietet.", Last(screen));
        }

        [Fact]
        public void ARiderOfTheCityGroupOnlySeesTheCityStationsAndTheirBikes()
        {
            // The shared login string is reused with a second rider's mail and password swapped
            // in.
            var screen = phone.Run("tap OK", Login.Replace("anna@rider.example", "ben@rider.example").Replace("Geheim123!", "Fahrrad456!"), "pin 2");

            Assert.Contains("=== Bahnhof Nord ===", Last(screen));
            Assert.Contains("[Button: Rad reservieren]", Last(screen));
        }

        [Fact]
        public void ABikeIsFoundByItsNumber()
        {
            // Searching by number leads to the page of the station where that bike stands.
            var screen = phone.Run("tap OK", Login, "go Rad suchen", "enter BikeId 1002", "tap Rad suchen");

            Assert.Contains("=== Am Marktplatz ===", Last(screen));
        }

        [Fact]
        public void TheAccountPageManagesTheAccountOnTheWebAndLogsOut()
        {
            var screen = phone.Run("tap OK", Login, "go Konto", "tap Persönliche Daten verwalten");
            Assert.Contains("E-Mail: anna@rider.example", Last(screen));

            // After logout the menu offers the login entry again and no longer lists the account
            // page.
            screen = phone.Run("go Konto", "tap Abmelden", "menu");
            Assert.Contains("- Anmelden", Last(screen));
            Assert.DoesNotContain("- Konto", Last(screen));
        }

        [Fact]
        public void RegisterAndPasswordForgottenShowTheirWebPages()
        {
            var screen = phone.Run("tap OK", "go Anmelden", "tap Registrieren");
            Assert.Contains("Konto anlegen", Last(screen));

            // The second run needs no OK, because the what's-new page was already shown in the
            // first.
            Assert.Contains("Sie erhalten dann eine E-Mail", Last(phone.Run("go Anmelden", "tap Passwort vergessen?")));
        }

        [Fact]
        public void SettingsAreKeptAcrossARestart()
        {
            // Turns a group off and sets expiresAfter to 5 on the settings page, then leaves for
            // the map.
            phone.Run("tap OK", "go Einstellungen", "toggle Lastenrad", "enter expiresAfter 5", "go Karte");

            // The output of this run includes the start map, so the missing pin 1 shows that the
            // map filter was kept as well as the settings values.
            var screen = phone.Run("go Einstellungen");
            Assert.Contains("pin 2:", screen);
            Assert.DoesNotContain("pin 1:", screen);
            Assert.Contains("[Switch Lastenrad: off]", Last(screen));
            Assert.Contains("[Slider expiresAfter: 5", Last(screen));
        }

        [Fact]
        public void FeesAndBikesShowTheSitePages()
        {
            var screen = phone.Run("tap OK", "go Tarife und Räder");
            Assert.Contains("Lastenrad Standard 3,00 € 15,00 €", Last(screen));
        }

        [Fact]
        public void TheContactPageMailsCallsRatesAndSelectsAStation()
        {
            // Picks a station through its pin, calls the phone number, opens the rating link, then
            // taps the mail address and picks an answer in the dialog that follows.
            var screen = phone.Run("tap OK", "go Kontakt und Feedback", "tap Station auswählen", "pin 1", "tap +49 000 1111111", "tap App bewerten", "tap kontakt@radverleih-nord.example", "answer Radverleih Melririo");

            Assert.Contains("Betreiber: Radverleih Nord", screen);
            Assert.Contains("[Phone] Calling +49 000 1111111.", screen);
            Assert.Contains("Browser: https://play.google.com/store/apps/details?id=bike.quabevan.nortenix", screen);
            Assert.Contains("[Mail] To: kontakt@radverleih-nord.example", Last(screen));
        }

        [Fact]
        public void OfflineTheMapShowsTheCachedStations()
        {
            // After going offline, the test leaves the map and returns to it, and the map must
            // still show pins, taken from the cache, with the offline notice.
            var screen = phone.Run("tap OK", "offline", "go Einstellungen", "go Karte");

            Assert.Contains("pin 1:", Last(screen));
            Assert.Contains("Offline.", Last(screen));
        }
    }
}
