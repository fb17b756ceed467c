// Stand-in for the scheme's backend (CopriServer): its seed data and the records it keeps.
using System.Text.Json.Serialization;

namespace CopriServer;

// The seed data as read from the data folder (camelCase JSON), and what the backend keeps beside it.

public sealed class Operator
{
    public string Name { get; set; } = "";
    public string Mail { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Hours { get; set; } = "";
}

public sealed class Station
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public List<string> Groups { get; set; } = [];

    /// <summary>A bike taken here can only be returned with a position (a Copri lock gives its own).</summary>
    public bool GpsRequired { get; set; }

    public Operator Operator { get; set; } = new();
}

public sealed class Tariff
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public double EurPerHour { get; set; }
    public int FreeMinutes { get; set; }
    public double MaxEurPerDay { get; set; }
    public double AboEurPerMonth { get; set; }
}

public sealed class Rider
{
    public string Mail { get; set; } = "";
    public string Password { get; set; } = "";
    public List<string> Groups { get; set; } = [];
}

/// <summary>
/// A bike of bikes.json. The lock fields (lockId, guid, userKey as 16 bytes hex, state, battery in
/// percent, fault, inReach) are read by the simulated Bluetooth locks too.
/// </summary>
public sealed class Bike
{
    public string Id { get; set; } = "";
    public string Station { get; set; } = ""; // where it stands; while booked, where it was taken
    public List<string> Groups { get; set; } = [];
    public string Lock { get; set; } = ""; // "Bluetooth", "Copri" or "Classic"
    public int? LockId { get; set; }
    public string? Guid { get; set; }
    public string? UserKey { get; set; }
    [JsonPropertyName("state")] public string? LockState { get; set; } // "open", "closed", "unknown"
    public double? Battery { get; set; }
    public string? Fault { get; set; } // e.g. "BOLD_IS_BLOCKED"
    public bool InReach { get; set; } = true;
    public string? Code { get; set; } // a classic bike's lock code
    public string Description { get; set; } = "";
    public string Wheels { get; set; } = "";
    public string Type { get; set; } = "";
    public Tariff Tariff { get; set; } = new();

    // Kept in memory only. Use: "free", "reserved" or "booked".
    [JsonIgnore] public string Use { get; set; } = "free";
    [JsonIgnore] public string? Rider { get; set; }
    [JsonIgnore] public DateTimeOffset? Since { get; set; }
    [JsonIgnore] public DateTimeOffset? Until { get; set; }
}

public sealed record Session(string Cookie, string Mail, string Device);

public sealed record Feedback(string Mail, string BikeId, bool IsBikeBroken, string Message, DateTimeOffset At);

public sealed record SurveyAnswer(string Key, string Text);

/// <summary>Type "one": one of the answers by key; "text": free text.</summary>
public sealed record SurveyQuestion(string Key, string Type, string Question, SurveyAnswer[] Answers);

public sealed class Survey(string id, string mail, string bikeId)
{
    public string Id { get; } = id;
    public string Mail { get; } = mail;
    public string BikeId { get; } = bikeId;
    public Dictionary<string, string>? Answers { get; set; }
}

/// <summary>A request that cannot be carried out; answered as "Failure code: message" plus fields.</summary>
public sealed class Failure(int code, string message, params (string Key, object Value)[] fields) : Exception(message)
{
    public int Code { get; } = code;
    public (string Key, object Value)[] Fields { get; } = fields;
}
