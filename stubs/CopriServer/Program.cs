// CopriServer: a stand-in for the bike-sharing scheme's backend ("copri"), which the rider's app
// talks to and which cannot be had here. It keeps all state in memory, seeded at start from the
// data folder (stations.json, bikes.json, riders.json), and serves over HTTPS on 127.0.0.1:
//   POST /APIjsonserver          the JSON API below (the app's server URI)
//   GET  /site/<name>.html       site pages: tariff_info_1, bike_info, agb, privacy, impress
//   GET  /app/register           register page (form; POST creates a rider in memory)
//   GET  /app/password-forgotten password forgotten page (form; POST answers the same for any mail)
//   GET  /app/account            the rider's account page (mail, groups, bikes); needs a valid
//                                session cookie as query ?authcookie=<cookie> or as cookie
//                                "authcookie" (then sets that cookie), else 403.
// The pages accept and ignore ?merchant_id=<id>.
//
// Start: dotnet run --project stubs/CopriServer [-- --port 8443 --cert a.pem --key a.key --data d]
// Options (command line, else environment COPRI_PORT, COPRI_CERT, COPRI_KEY, COPRI_DATA,
// COPRI_RESERVATION): port 443; cert/key: the PEM pair made by make-cert.sh (default
// cert/localhost.pem and cert/localhost.key beside this file); data: stubs/data; reservation: how
// long a reservation lasts, in seconds, 900.
//
// ==== Protocol ==================================================================================
// Request: POST body, one JSON object {"request": "<name>", "authcookie": "<cookie>", ...params}
// with JSON strings, numbers and booleans. "authcookie" may be missing or "" where no session is
// needed. The bike a request is about is given as "bike": "<id>".
//
// Answer: HTTP 200 with one JSON object, for failures too:
//   response        the request name as given ("" if none)
//   response_state  "OK", or "Failure <code>: <text>" with one of the codes below
//   copri_version   this server's version, "4.1.23"
//   authcookie      the cookie of the session valid after the request, else "" (login: the new one;
//                   logout: "")
//   ...             on OK the request's fields below; on a failure only the failure's own fields
//                   (stations excepted, see there)
//
// Failure codes:
//   1001 auth cookie not defined or invalid: no session given, or the cookie is unknown (e.g. after
//        logout)
//   1002 login refused: unknown mail or wrong password
//   1003 bad request: body not a JSON object, unknown request, parameter missing or invalid (any
//        request)
//   2001 bike not found
//   2002 bike not available: not free, or it shares no group with the rider
//   2003 too many bikes: the rider has 3 reserved or booked already
//   2004 the bike is not reserved/booked by this rider as the request needs
//   2005 the request does not fit the bike's lock kind
//   2006 return refused: the lock is open
//   3001 not at station; extra fields: station (id of the nearest station), distance (int, metres)
//   3002 no GPS data: the return needs a position and none was given
//   3003 survey unknown, not this rider's or answered already, or an answer it does not offer
//   4001 copri lock out of reach
//   4002 copri lock cannot open, the bolt is blocked
//
// Objects in answers (times local ISO 8601 with offset, "yyyy-MM-ddTHH:mm:sszzz"):
//   Station  {station, name, latitude, longitude, groups: [string], gps_required: bool,
//             operator: {name, mail, phone, hours, uri}}; operator.uri is where feedback goes: this
//             server's API URI as the request reached it, "https://<host[:port]>/APIjsonserver".
//   Bike     {bike, station, groups: [string], lock: "Bluetooth" | "Copri" | "Classic",
//             state: "free" | "reserved" | "booked", description, wheels: "Two" | "Trike",
//             type: "Cargo" | "City", tariff: {id, name, eur_per_hour, free_minutes: int,
//             max_eur_per_day, abo_eur_per_month}, operator_uri (as operator.uri)}
//             "station": where the bike stands; while booked, where it was taken from.
//             + Bluetooth and Copri locks: lock_state: "open" | "closed" | "unknown"
//             + Bluetooth locks: lock_id: int, guid, battery (0..100; absent while unknown)
//             + when reserved or booked by the session's rider: mail, since (reserved or booked
//               at), until (reservation expiry; only while reserved), code (Classic: lock code)
//
// Requests (S: needs a valid session, else 1001), parameters -> answer fields, failure codes:
//   login     mail, password, device (the phone's id) -> authcookie, mail, user_groups: [string]
//                                                                                             1002
//   logout    S -> (authcookie "": the session ends)
//   stations  optional authcookie, optional groups: [string]
//             -> stations: [Station], bikes: [Bike] (the free bikes at those stations),
//                bikes_occupied: [Bike] (the session rider's reserved and booked bikes, else []),
//                resource_urls: {fees, bikes, agb, privacy, impress} (paths from the host root,
//                e.g. "site/agb.html").
//             Given groups (even []), only stations and free bikes sharing a group with them come;
//             the rider's own bikes always. An authcookie that is no valid session gives
//             "Failure 1001" with all these fields still there (bikes_occupied []).
//   bikes_occupied  S -> bikes_occupied: [Bike]
//   reserve   S, bike (free) -> bike: Bike (reserved for 15 minutes (option reservation): since,
//             until; unbooked by until, it is free again)                                2001-2003
//   cancel    S, bike (reserved by this rider) -> bike: Bike (free)                     2001, 2004
//   keys      S, bike (Bluetooth, reserved or booked by this rider) -> bike (id), lock_id, guid,
//             seed (32 hex digits, 16 fresh random bytes each call), user_key (32 hex digits)
//                                                                                 2001, 2004, 2005
//   book      S, bike (reserved by this rider, or free) -> bike: Bike (booked, since now)
//                                                                                        2001-2004
//   lock_state  S, bike (Bluetooth, reserved or booked by this rider), lock_state: "open" |
//             "closed" | "unknown", optional battery (0..100) -> bike: Bike       2001, 2004, 2005
//   copri_open, copri_close  S, bike (Copri, booked by this rider)
//             -> bike: Bike (lock_state "open" / "closed")            2001, 2004, 2005, 4001, 4002
//   return    S, bike (booked by this rider), optional latitude, longitude (degrees), accuracy
//             (metres), age (seconds); accuracy and age are ignored.
//             With a position the nearest station within 100 m takes the bike, else 3001. Without
//             one, a Copri lock gives its own position (taken as the station the bike came from);
//             other bikes from a station with gps_required fail with 3002, else go back there.
//             -> bike: Bike (free at the station), station, co2saving (German text for the rider,
//                "Einsparung: 0,13 kg CO2 auf 1,0 km"), co2_kg, distance_km (between the stations
//                of booking and return), minutes (int, booked time),
//                mini_survey: {survey (id), title, subtitle, footer,
//                questions: [{key, type: "one" | "text", question, answers: [{key, text}] ([] for
//                "text")}]}                                           2001, 2004, 2006, 3001, 3002
//   feedback  S, bike, is_bike_broken: bool, optional message -> (no fields)                  2001
//   survey    S, survey (id from mini_survey), answers: {<question key>: <answer key ("one") or
//             free text ("text")>}, questions left out stay unanswered -> (no fields)         3003
// ================================================================================================

using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using CopriServer;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(
    new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });

string projectDir = typeof(Backend).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
    .First(a => a.Key == "ProjectDir").Value!;
string Setting(string name, string fallback) =>
    builder.Configuration[name]
    ?? Environment.GetEnvironmentVariable("COPRI_" + name.ToUpperInvariant())
    ?? fallback;

int port = int.Parse(Setting("port", "443"));
string certFile = Setting("cert", Path.Combine(projectDir, "cert", "localhost.pem"));
string keyFile = Setting("key", Path.Combine(projectDir, "cert", "localhost.key"));
string dataDir = Setting("data", Path.Combine(projectDir, "..", "data"));

builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port,
    listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(certFile, keyFile))));

var backend = Backend.Load(dataDir, TimeSpan.FromSeconds(int.Parse(Setting("reservation", "900"))));
var app = builder.Build();

app.MapPost("/APIjsonserver", async (HttpRequest request) =>
{
    JsonElement body;
    try
    {
        body = (await JsonDocument.ParseAsync(request.Body)).RootElement;
    }
    catch (JsonException)
    {
        body = default;
    }
    string json = backend.Handle(body, request.Host.Value ?? "localhost");
    return Results.Content(json, "application/json; charset=utf-8");
});

var contentTypes = new FileExtensionContentTypeProvider();
contentTypes.Mappings[".html"] = "text/html; charset=utf-8";
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(projectDir, "site")),
    RequestPath = "/site",
    ContentTypeProvider = contentTypes,
});
Pages.Map(app, backend);

Console.WriteLine($"CopriServer {Backend.Version}: https://127.0.0.1:{port}/APIjsonserver, "
    + $"data {Path.GetFullPath(dataDir)}");
app.Run();
