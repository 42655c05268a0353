// Stand-in for the meeting store behind the guest link (the Azure Functions saveMeetingFile and GetMeeting):
// keeps each shared meeting in memory under its RowKey.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Office365Stub
{
    public static class MeetingStore
    {
        private static readonly ConcurrentDictionary<string, JsonObject> meetings = new();

        public static void Map(WebApplication app)
        {
            app.MapPost("/api/saveMeetingFile", async (HttpRequest request) =>
            {
                var storage = (JsonObject)await JsonNode.ParseAsync(request.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
                var rowKey = (string)storage["rowKey"];
                if (string.IsNullOrEmpty(rowKey))
                {
                    rowKey = Guid.NewGuid().ToString();
                    storage.Remove("rowKey");
                    storage["rowKey"] = rowKey;
                }
                meetings[rowKey] = storage;
                return Results.Json(storage);
            });

            app.MapPost("/api/GetMeeting", async (HttpRequest request) =>
            {
                var rowKey = (await new StreamReader(request.Body).ReadToEndAsync()).Trim();
                return meetings.TryGetValue(rowKey, out var storage) ? Results.Json(storage) : Results.NotFound();
            });
        }
    }
}
