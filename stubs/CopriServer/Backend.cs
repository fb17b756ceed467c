// Stand-in for the scheme's backend (CopriServer): the state it keeps and the requests of its JSON API.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CopriServer;

/// <summary>
/// The backend's state and the requests of the protocol described at the top of Program.cs. All
/// state is in memory; one lock serialises the requests.
/// </summary>
public sealed class Backend
{
    public const string Version = "4.1.23";
    const int MaxBikesPerRider = 3;
    const double StationRadiusMetres = 100;
    const double Co2KgPerKm = 0.12;

    static readonly JsonSerializerOptions DataJson = new(JsonSerializerDefaults.Web);
    static readonly JsonSerializerOptions AnswerJson = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
    static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    static readonly SurveyQuestion[] SurveyQuestions =
    [
        new("q1", "one", "Wie zufrieden waren Sie mit dem Rad?",
            [new("1", "sehr zufrieden"), new("2", "zufrieden"), new("3", "unzufrieden")]),
        new("q2", "one", "Wofür haben Sie das Rad genutzt?",
            [new("1", "Einkauf"), new("2", "Arbeitsweg"), new("3", "Freizeit"), new("4", "Transport")]),
        new("q3", "text", "Was können wir besser machen?", []),
    ];

    readonly object gate = new();
    readonly List<Station> stations;
    readonly Dictionary<string, Bike> bikes;
    readonly Dictionary<string, Rider> riders;
    readonly Dictionary<string, Session> sessions = [];
    readonly Dictionary<string, Survey> surveys = [];
    readonly List<Feedback> feedback = [];
    readonly Dictionary<string, Action<Call>> requests;
    readonly TimeSpan reservationTime;

    Backend(List<Station> stations, List<Bike> bikes, List<Rider> riders, TimeSpan reservationTime)
    {
        this.reservationTime = reservationTime;
        this.stations = stations;
        this.bikes = bikes.ToDictionary(bike => bike.Id);
        this.riders = riders.ToDictionary(rider => rider.Mail, StringComparer.OrdinalIgnoreCase);
        foreach (var bike in bikes.Where(bike => !stations.Any(station => station.Id == bike.Station)))
            throw new InvalidDataException($"Bike {bike.Id} stands at unknown station {bike.Station}.");

        requests = new()
        {
            ["login"] = Login,
            ["logout"] = Logout,
            ["stations"] = Stations,
            ["bikes_occupied"] = call => call.Reply["bikes_occupied"] = Occupied(call, NeedRider(call)),
            ["reserve"] = Reserve,
            ["cancel"] = Cancel,
            ["keys"] = Keys,
            ["book"] = Book,
            ["lock_state"] = LockState,
            ["copri_open"] = call => MoveCopriLock(call, "open"),
            ["copri_close"] = call => MoveCopriLock(call, "closed"),
            ["return"] = Return,
            ["feedback"] = SubmitFeedback,
            ["survey"] = AnswerSurvey,
        };
    }

    public static Backend Load(string dataDir, TimeSpan reservationTime)
    {
        T Read<T>(string file) =>
            JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, file)), DataJson)
            ?? throw new InvalidDataException($"{file} is empty.");

        return new Backend(Read<List<Station>>("stations.json"), Read<List<Bike>>("bikes.json"),
            Read<List<Rider>>("riders.json"), reservationTime);
    }

    #region Protocol

    /// <summary>Answers one request body (undefined if it was no JSON) as JSON text.</summary>
    public string Handle(JsonElement body, string host)
    {
        var call = new Call(body, host);
        string name = call.Str("request") ?? "";
        var reply = call.Reply;
        reply["response"] = name;
        reply["response_state"] = "OK";
        reply["copri_version"] = Version;
        reply["authcookie"] = "";

        lock (gate)
        {
            string? cookie = call.Str("authcookie");
            call.Session = cookie is { Length: > 0 } && sessions.TryGetValue(cookie, out var session) ? session : null;
            try
            {
                EndExpiredReservations();
                if (body.ValueKind != JsonValueKind.Object)
                    throw new Failure(1003, "the body is not a JSON object");
                if (!requests.TryGetValue(name, out var handler))
                    throw new Failure(1003, $"unknown request '{name}'");
                handler(call);
            }
            catch (Failure failure)
            {
                reply["response_state"] = $"Failure {failure.Code}: {failure.Message}";
                foreach (var (key, value) in failure.Fields)
                    reply[key] = value;
            }
            reply["authcookie"] = call.Session?.Cookie ?? "";
            string who = string.Join(" ", new[] { name, call.Session?.Mail, call.Str("bike") }
                .Where(part => !string.IsNullOrEmpty(part)));
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {who}: {reply["response_state"]}");
            return JsonSerializer.Serialize(reply, AnswerJson);
        }
    }

    void Login(Call call)
    {
        string mail = call.Need("mail"), password = call.Need("password"), device = call.Need("device");
        if (!riders.TryGetValue(mail, out var rider) || rider.Password != password)
            throw new Failure(1002, "unknown mail or wrong password");

        call.Session = new Session(Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)), rider.Mail, device);
        sessions[call.Session.Cookie] = call.Session;
        call.Reply["mail"] = rider.Mail;
        call.Reply["user_groups"] = rider.Groups;
    }

    void Logout(Call call)
    {
        NeedRider(call);
        sessions.Remove(call.Session!.Cookie);
        call.Session = null;
    }

    void Stations(Call call)
    {
        var filter = call.Strings("groups");
        bool Shown(List<string> groups) => filter == null || groups.Intersect(filter).Any();

        var shown = stations.Where(station => Shown(station.Groups)).ToList();
        call.Reply["stations"] = shown.Select(station => StationView(station, call.Host)).ToList();
        call.Reply["bikes"] = bikes.Values
            .Where(bike => bike.Use == "free" && Shown(bike.Groups) && shown.Any(station => station.Id == bike.Station))
            .Select(bike => BikeView(bike, call)).ToList();
        call.Reply["bikes_occupied"] = call.Session == null ? [] : Occupied(call, riders[call.Session.Mail]);
        call.Reply["resource_urls"] = new
        {
            fees = "site/tariff_info_1.html",
            bikes = "site/bike_info.html",
            agb = "site/agb.html",
            privacy = "site/privacy.html",
            impress = "site/impress.html",
        };
        if (!string.IsNullOrEmpty(call.Str("authcookie")) && call.Session == null)
            throw new Failure(1001, "auth cookie not defined or invalid");
    }

    void Reserve(Call call)
    {
        var rider = NeedRider(call);
        var bike = NeedBike(call);
        CheckAvailable(rider, bike);
        bike.Use = "reserved";
        bike.Rider = rider.Mail;
        bike.Since = DateTimeOffset.Now;
        bike.Until = bike.Since.Value + reservationTime;
        call.Reply["bike"] = BikeView(bike, call);
    }

    void Cancel(Call call)
    {
        var bike = NeedOwn(call, NeedRider(call), "reserved");
        SetFree(bike);
        call.Reply["bike"] = BikeView(bike, call);
    }

    void Keys(Call call)
    {
        var bike = NeedOwn(call, NeedRider(call), "reserved", "booked");
        NeedLock(bike, "Bluetooth");
        call.Reply["bike"] = bike.Id;
        call.Reply["lock_id"] = bike.LockId;
        call.Reply["guid"] = bike.Guid;
        call.Reply["seed"] = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        call.Reply["user_key"] = bike.UserKey;
    }

    void Book(Call call)
    {
        var rider = NeedRider(call);
        var bike = NeedBike(call);
        if (bike.Rider != rider.Mail)
            CheckAvailable(rider, bike);
        else if (bike.Use != "reserved")
            throw new Failure(2004, $"bike {bike.Id} is booked by this rider already");

        bike.Use = "booked";
        bike.Rider = rider.Mail;
        bike.Since = DateTimeOffset.Now;
        bike.Until = null;
        call.Reply["bike"] = BikeView(bike, call);
    }

    void LockState(Call call)
    {
        var bike = NeedOwn(call, NeedRider(call), "reserved", "booked");
        NeedLock(bike, "Bluetooth");
        string state = call.Need("lock_state");
        if (state is not ("open" or "closed" or "unknown"))
            throw new Failure(1003, $"lock_state '{state}' is none of open, closed, unknown");
        double? battery = call.Num("battery");
        if (battery is < 0 or > 100)
            throw new Failure(1003, "battery is not within 0..100");

        bike.LockState = state;
        bike.Battery = battery ?? bike.Battery;
        call.Reply["bike"] = BikeView(bike, call);
    }

    void MoveCopriLock(Call call, string target)
    {
        var bike = NeedOwn(call, NeedRider(call), "booked");
        NeedLock(bike, "Copri");
        if (!bike.InReach)
            throw new Failure(4001, $"the lock of bike {bike.Id} is out of reach");
        if (target == "open" && bike.Fault == "BOLD_IS_BLOCKED")
            throw new Failure(4002, $"the lock of bike {bike.Id} cannot open, the bolt is blocked");

        bike.LockState = target;
        call.Reply["bike"] = BikeView(bike, call);
    }

    void Return(Call call)
    {
        var rider = NeedRider(call);
        var bike = NeedOwn(call, rider, "booked");
        if (bike.LockState == "open")
            throw new Failure(2006, $"the lock of bike {bike.Id} is open; close it before returning");

        var from = stations.First(station => station.Id == bike.Station);
        Station at;
        double? latitude = call.Num("latitude"), longitude = call.Num("longitude");
        if (latitude != null && longitude != null)
        {
            var (nearest, metres) = stations
                .Select(station => (station, Metres(latitude.Value, longitude.Value, station.Latitude, station.Longitude)))
                .MinBy(pair => pair.Item2);
            if (metres > StationRadiusMetres)
                throw new Failure(3001, $"the bike is not at a station; the nearest station {nearest.Id} is {metres:0} m away",
                    ("station", nearest.Id), ("distance", (int)Math.Round(metres)));
            at = nearest;
        }
        else if (bike.Lock != "Copri" && from.GpsRequired)
            throw new Failure(3002, "no GPS data: a return at this station needs the bike's position");
        else
            at = from;

        double km = Metres(from.Latitude, from.Longitude, at.Latitude, at.Longitude) / 1000;
        double co2 = km * Co2KgPerKm;
        int minutes = (int)Math.Round((DateTimeOffset.Now - bike.Since!.Value).TotalMinutes);
        bike.Station = at.Id;
        SetFree(bike);

        var survey = new Survey($"S{surveys.Count + 1}", rider.Mail, bike.Id);
        surveys[survey.Id] = survey;
        call.Reply["bike"] = BikeView(bike, call);
        call.Reply["station"] = at.Id;
        call.Reply["co2saving"] = string.Format(German, "Einsparung: {0:0.00} kg CO2 auf {1:0.0} km", co2, km);
        call.Reply["co2_kg"] = Math.Round(co2, 3);
        call.Reply["distance_km"] = Math.Round(km, 2);
        call.Reply["minutes"] = minutes;
        call.Reply["mini_survey"] = new
        {
            survey = survey.Id,
            title = "Ihre Meinung zählt",
            subtitle = $"Drei kurze Fragen zu Ihrer Fahrt mit Rad {bike.Id}",
            footer = "Vielen Dank für Ihre Antworten!",
            questions = SurveyQuestions,
        };
    }

    void SubmitFeedback(Call call)
    {
        var rider = NeedRider(call);
        var bike = NeedBike(call);
        bool broken = call.Bool("is_bike_broken");
        string message = call.Str("message") ?? "";
        feedback.Add(new Feedback(rider.Mail, bike.Id, broken, message, DateTimeOffset.Now));
        Console.WriteLine($"  feedback on bike {bike.Id}: broken={broken}, \"{message}\"");
    }

    void AnswerSurvey(Call call)
    {
        var rider = NeedRider(call);
        string id = call.Need("survey");
        if (!surveys.TryGetValue(id, out var survey) || survey.Mail != rider.Mail || survey.Answers != null)
            throw new Failure(3003, $"survey {id} is unknown or answered already");
        if (!call.Body.TryGetProperty("answers", out var given) || given.ValueKind != JsonValueKind.Object)
            throw new Failure(1003, "parameter answers missing");

        var answers = new Dictionary<string, string>();
        foreach (var answer in given.EnumerateObject())
        {
            var question = SurveyQuestions.FirstOrDefault(question => question.Key == answer.Name);
            string? value = answer.Value.ValueKind == JsonValueKind.String ? answer.Value.GetString() : null;
            bool offered = question != null && value != null
                && (question.Type == "text" || question.Answers.Any(option => option.Key == value));
            if (!offered)
                throw new Failure(3003, $"answer '{answer.Name}' is not one the survey offers");
            answers[answer.Name] = value!;
        }
        survey.Answers = answers;
        string text = string.Join(", ", answers.Select(pair => $"{pair.Key}={pair.Value}"));
        Console.WriteLine($"  survey {id} on bike {survey.BikeId}: {text}");
    }

    #endregion

    #region Pages

    /// <summary>Adds a rider; gives the reason if that is not possible, else null.</summary>
    public string? Register(string mail, string password)
    {
        lock (gate)
        {
            if (!mail.Contains('@') || mail.Length < 3)
                return "Bitte geben Sie eine gültige E-Mail-Adresse an.";
            if (password.Length < 8)
                return "Das Passwort muss mindestens 8 Zeichen lang sein.";
            if (riders.ContainsKey(mail))
                return "Zu dieser E-Mail-Adresse besteht bereits ein Konto.";
            riders[mail] = new Rider { Mail = mail, Password = password, Groups = ["300103"] };
            Console.WriteLine($"  registered {mail}");
            return null;
        }
    }

    public bool IsRider(string mail)
    {
        lock (gate)
            return riders.ContainsKey(mail);
    }

    /// <summary>The rider of a valid session and lines about their bikes, or null.</summary>
    public (Rider Rider, List<string> Bikes)? Account(string? cookie)
    {
        lock (gate)
        {
            if (cookie == null || !sessions.TryGetValue(cookie, out var session))
                return null;
            EndExpiredReservations();
            var lines = bikes.Values.Where(bike => bike.Rider == session.Mail)
                .Select(bike => $"Rad {bike.Id} ({bike.Description}): "
                    + $"{(bike.Use == "booked" ? "gebucht" : "reserviert")} seit {bike.Since:dd.MM.yyyy HH:mm} Uhr")
                .ToList();
            return (riders[session.Mail], lines);
        }
    }

    #endregion

    #region Helpers

    void EndExpiredReservations()
    {
        foreach (var bike in bikes.Values.Where(bike => bike.Use == "reserved" && bike.Until < DateTimeOffset.Now))
            SetFree(bike);
    }

    static void SetFree(Bike bike)
    {
        bike.Use = "free";
        bike.Rider = null;
        bike.Since = null;
        bike.Until = null;
    }

    Rider NeedRider(Call call) =>
        call.Session != null ? riders[call.Session.Mail] : throw new Failure(1001, "auth cookie not defined or invalid");

    Bike NeedBike(Call call)
    {
        string id = call.Need("bike");
        return bikes.TryGetValue(id, out var bike) ? bike : throw new Failure(2001, $"bike {id} not found");
    }

    Bike NeedOwn(Call call, Rider rider, params string[] uses)
    {
        var bike = NeedBike(call);
        if (bike.Rider != rider.Mail || !uses.Contains(bike.Use))
            throw new Failure(2004, $"bike {bike.Id} is not {string.Join(" or ", uses)} by this rider");
        return bike;
    }

    static void NeedLock(Bike bike, string kind)
    {
        if (bike.Lock != kind)
            throw new Failure(2005, $"bike {bike.Id} has a {bike.Lock} lock, not a {kind} lock");
    }

    void CheckAvailable(Rider rider, Bike bike)
    {
        if (bike.Use != "free" || !bike.Groups.Intersect(rider.Groups).Any())
            throw new Failure(2002, $"bike {bike.Id} is not available");
        if (bikes.Values.Count(other => other.Rider == rider.Mail) >= MaxBikesPerRider)
            throw new Failure(2003, $"too many bikes: {MaxBikesPerRider} are reserved or booked already");
    }

    List<Dictionary<string, object?>> Occupied(Call call, Rider rider) =>
        bikes.Values.Where(bike => bike.Rider == rider.Mail).Select(bike => BikeView(bike, call)).ToList();

    static string ApiUri(string host) => $"https://{host}/APIjsonserver";

    static string? Time(DateTimeOffset? time) => time?.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

    static object StationView(Station station, string host) => new
    {
        station = station.Id,
        name = station.Name,
        latitude = station.Latitude,
        longitude = station.Longitude,
        groups = station.Groups,
        gps_required = station.GpsRequired,
        @operator = new
        {
            name = station.Operator.Name,
            mail = station.Operator.Mail,
            phone = station.Operator.Phone,
            hours = station.Operator.Hours,
            uri = ApiUri(host),
        },
    };

    static Dictionary<string, object?> BikeView(Bike bike, Call call)
    {
        var view = new Dictionary<string, object?>
        {
            ["bike"] = bike.Id,
            ["station"] = bike.Station,
            ["groups"] = bike.Groups,
            ["lock"] = bike.Lock,
            ["state"] = bike.Use,
            ["description"] = bike.Description,
            ["wheels"] = bike.Wheels,
            ["type"] = bike.Type,
            ["tariff"] = bike.Tariff,
            ["operator_uri"] = ApiUri(call.Host),
        };
        if (bike.Lock != "Classic")
            view["lock_state"] = bike.LockState ?? "unknown";
        if (bike.Lock == "Bluetooth")
        {
            view["lock_id"] = bike.LockId;
            view["guid"] = bike.Guid;
            if (bike.Battery != null)
                view["battery"] = bike.Battery;
        }
        if (bike.Rider != null && bike.Rider == call.Session?.Mail)
        {
            view["mail"] = bike.Rider;
            view["since"] = Time(bike.Since);
            if (bike.Use == "reserved")
                view["until"] = Time(bike.Until);
            if (bike.Lock == "Classic")
                view["code"] = bike.Code;
        }
        return view;
    }

    /// <summary>Great-circle distance in metres.</summary>
    static double Metres(double latitude1, double longitude1, double latitude2, double longitude2)
    {
        const double EarthRadius = 6371000;
        double Radians(double degrees) => degrees * Math.PI / 180;
        double dLatitude = Radians(latitude2 - latitude1), dLongitude = Radians(longitude2 - longitude1);
        double a = Math.Pow(Math.Sin(dLatitude / 2), 2)
            + Math.Cos(Radians(latitude1)) * Math.Cos(Radians(latitude2)) * Math.Pow(Math.Sin(dLongitude / 2), 2);
        return 2 * EarthRadius * Math.Asin(Math.Sqrt(a));
    }

    #endregion
}

/// <summary>One request: its body, the host it reached, the session it names, the answer being built.</summary>
sealed class Call(JsonElement body, string host)
{
    public JsonElement Body { get; } = body;
    public string Host { get; } = host;
    public Session? Session { get; set; }
    public Dictionary<string, object?> Reply { get; } = [];

    JsonElement? Get(string name) =>
        Body.ValueKind == JsonValueKind.Object && Body.TryGetProperty(name, out var value) ? value : null;

    public string? Str(string name) => Get(name) is { ValueKind: JsonValueKind.String } value ? value.GetString() : null;

    public string Need(string name) =>
        Str(name) is { Length: > 0 } value ? value : throw new Failure(1003, $"parameter {name} missing");

    public double? Num(string name) => Get(name) is { ValueKind: JsonValueKind.Number } value ? value.GetDouble() : null;

    public bool Bool(string name) => Get(name) switch
    {
        { ValueKind: JsonValueKind.True } => true,
        { ValueKind: JsonValueKind.False } => false,
        _ => throw new Failure(1003, $"parameter {name} missing"),
    };

    public List<string>? Strings(string name) => Get(name) is { ValueKind: JsonValueKind.Array } value
        ? value.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.String).Select(item => item.GetString()!).ToList()
        : null;
}
