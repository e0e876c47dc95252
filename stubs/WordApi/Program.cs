// Stand-in for the word service that DailyWord calls: the three POST endpoints under /api/, answered
// from a JSON data file (words.json beside it, or the path given as the first argument).
using System.Globalization;
using System.Text.Json;

var words = JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "words.json")));
var builder = WebApplication.CreateBuilder();
// The app's models spell the names in PascalCase.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

// The date comes month first, as MM-dd-yyyy; every word of that day is returned.
app.MapPost("/api/GetWordInfoByDate", (JsonElement body) =>
{
    var date = DateTime.ParseExact(body.GetProperty("date").GetString(), "MM-dd-yyyy", CultureInfo.InvariantCulture);
    return new { Result = words.Where(w => w.WordDate.Date == date).ToList() };
});
app.MapPost("/api/GetWordInfoByID", (JsonElement body) =>
    new { Result = words.FirstOrDefault(w => w.WordID == body.GetProperty("WordID").GetInt32()) });
app.MapPost("/api/GetAllWords", () => new { Result = words.Select(w => new { w.WordID, w.Word }) });

// ASPNETCORE_URLS, the usual setting, may give another address.
app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:5775");

record Entry(int WordID, string Word, string WordMeaning, string WordSentence, DateTime WordDate);
