using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using MySqlConnector;

namespace StaffAppWebService.Tests;

/// <summary>
/// Calls the running web service as the staff app does (SOAP 1.1) and reads the stand-in's SMS outbox.
/// </summary>
static class Service
{
    /// <summary>
    /// The STAFFAPP_URL environment variable overrides the default address.
    /// </summary>
    static readonly string Address = Environment.GetEnvironmentVariable("STAFFAPP_URL") ?? "http://127.0.0.1:8080/WebService.asmx";
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Tempuri = "http://tempuri.org/";
    static readonly HttpClient Http = new();

    public static string ProfilePics
    {
        get
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs from the test binary's folder to the first folder holding
            // src/WebService.asmx, so the picture folder is found relative to the checkout rather
            // than by a fixed path.
            while (!File.Exists(Path.Combine(folder.FullName, "src", "WebService.asmx")))
                folder = folder.Parent!;
            return Path.Combine(folder.FullName, "src", "ProfilePics");
        }
    }

    /// <summary>The six values that most calls carry, for a seeded staff member.</summary>
    public static Dictionary<string, string?> Staff(string mobileNo, string password, string imeiNo, string schoolCode = "AA01") => new()
    {
        ["SchoolCode"] = schoolCode,
        ["MobileNo"] = mobileNo,
        ["Password"] = password,
        ["IMEINo"] = imeiNo,
        ["RegID_PushNotification"] = "reg-" + mobileNo,
        ["AppVersion"] = "1.0",
    };

    /// <summary>Calls a web method that takes one JSON request: the request with the values added.</summary>
    public static JsonNode Call(string method, Dictionary<string, string?> request, params (string Name, string Value)[] values)
    {
        // Copies the dictionary so a shared one such as a static staff member is never changed; a
        // value whose name is already present replaces it.
        var json = new Dictionary<string, string?>(request);
        foreach (var (name, value) in values)
            json[name] = value;
        return Call(method, ("strJSON", JsonSerializer.Serialize(json)));
    }

    public static JsonNode Call(string method, params (string Name, string Value)[] values)
    {
        var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
            new XElement(Tempuri + method, values.Select(v => new XElement(Tempuri + v.Name, v.Value)))));
        var content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml");
        content.Headers.Add("SOAPAction", $"\"http://tempuri.org/{method}\"");
        // The calls block on Result. A SOAP 1.1 fault comes back as HTTP 500, so
        // EnsureSuccessStatusCode throws and the test fails instead of reading a fault as an
        // answer.
        var answer = Http.PostAsync(Address, content).Result;
        answer.EnsureSuccessStatusCode();
        // Single throws unless exactly one Result element is present; its text is the JSON string
        // the web method returns.
        var result = XDocument.Parse(answer.Content.ReadAsStringAsync().Result).Descendants(Tempuri + method + "Result").Single();
        return JsonNode.Parse(result.Value)!;
    }

    /// <summary>The messages that wait in the outbox for that mobile number, oldest first.</summary>
    public static List<string> Sms(string mobileNo)
    {
        using var connection = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=staffapp;Password=staffapp;Database=staffapp");
        connection.Open();
        // Rows come in SMSID order, and the tests take the last one as the newest message.
        using var command = new MySqlCommand("SELECT Message FROM SMSOutbox WHERE MobileNo = @mobileNo ORDER BY SMSID", connection);
        command.Parameters.AddWithValue("@mobileNo", mobileNo);
        using var reader = command.ExecuteReader();
        var messages = new List<string>();
        while (reader.Read())
            messages.Add(reader.GetString(0));
        return messages;
    }
}
