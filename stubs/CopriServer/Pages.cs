// Stand-in for the scheme's backend (CopriServer): the register, password forgotten and account pages.
using System.Net;
using System.Text;

namespace CopriServer;

/// <summary>
/// The web pages the app opens in web views: register, password forgotten and the rider's account.
/// </summary>
static class Pages
{
    const string CookieName = "authcookie";

    public static void Map(WebApplication app, Backend backend)
    {
        app.MapGet("/app/register", () => Html("Registrieren", RegisterForm("")));
        app.MapPost("/app/register", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string mail = form["mail"].ToString().Trim();
            string? error = backend.Register(mail, form["password"].ToString());
            return error == null
                ? Html("Registrieren", $"<p>Ihr Konto für {Encode(mail)} ist angelegt. Sie können sich jetzt in der App anmelden.</p>")
                : Html("Registrieren", $"<p><b>{Encode(error)}</b></p>{RegisterForm(mail)}", 400);
        });

        app.MapGet("/app/password-forgotten", () => Html("Passwort vergessen",
            "<p>Geben Sie die E-Mail-Adresse Ihres Kontos an. Sie erhalten dann eine E-Mail, "
            + "mit der Sie ein neues Passwort setzen können.</p>"
            + "<form method=\"post\"><p><label>E-Mail <input type=\"email\" name=\"mail\" required></label></p>"
            + "<p><button type=\"submit\">Absenden</button></p></form>"));
        app.MapPost("/app/password-forgotten", async (HttpRequest request) =>
        {
            string mail = (await request.ReadFormAsync())["mail"].ToString().Trim();
            Console.WriteLine($"  password forgotten for {mail} (known: {backend.IsRider(mail)})");
            return Html("Passwort vergessen",
                $"<p>Falls zu {Encode(mail)} ein Konto besteht, haben wir eine E-Mail mit weiteren Schritten dorthin gesendet.</p>");
        });

        app.MapGet("/app/account", (HttpRequest request, HttpResponse response) =>
        {
            string? cookie = request.Query[CookieName].FirstOrDefault() ?? request.Cookies[CookieName];
            var account = backend.Account(cookie);
            if (account == null)
                return Refused();

            var (rider, bikes) = account.Value;
            response.Cookies.Append(CookieName, cookie!,
                new CookieOptions { HttpOnly = true, Secure = true, SameSite = SameSiteMode.Lax });
            string bikeList = bikes.Count == 0
                ? "<p>Sie haben zur Zeit kein Rad reserviert oder gebucht.</p>"
                : "<ul>" + string.Concat(bikes.Select(line => $"<li>{Encode(line)}</li>")) + "</ul>";
            return Html("Mein Konto",
                $"<p>E-Mail: {Encode(rider.Mail)}</p><p>Radgruppen: {Encode(string.Join(", ", rider.Groups))}</p>"
                + $"<h2>Meine Räder</h2>{bikeList}"
                + "<p>Ihre Daten ändern Sie über die App oder per E-Mail an den Betreiber.</p>");
        });
    }

    static IResult Refused() => Html("Mein Konto",
        "<p>Diese Seite ist nur nach der Anmeldung erreichbar. Bitte melden Sie sich in der App an.</p>", 403);

    static string RegisterForm(string mail) =>
        "<form method=\"post\">"
        + $"<p><label>E-Mail <input type=\"email\" name=\"mail\" value=\"{Encode(mail)}\" required></label></p>"
        + "<p><label>Passwort (mindestens 8 Zeichen) <input type=\"password\" name=\"password\" minlength=\"8\" required></label></p>"
        + "<p><button type=\"submit\">Konto anlegen</button></p></form>";

    static string Encode(string text) => WebUtility.HtmlEncode(text);

    static IResult Html(string title, string body, int status = 200) => Results.Content(
        "<!DOCTYPE html><html lang=\"de\"><head><meta charset=\"utf-8\">"
        + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">"
        + $"<title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>",
        "text/html; charset=utf-8", Encoding.UTF8, status);
}
