// Stand-in for Microsoft Graph v1.0: only the paths ValdaDex calls, with Graph's JSON shapes, held in memory
// and started from office365.json (the user, people, a group with its team, a To Do list, events from now on).
using System.Text;
using System.Text.Json.Nodes;

namespace Office365Stub
{
    public class GraphStore
    {
        public JsonObject User;
        public readonly List<JsonObject> People = new(), Groups = new(), Events = new(), Plans = new(), Buckets = new(), Tasks = new(),
            TodoLists = new(), TodoTasks = new(), Messages = new(), Attachments = new(), Items = new();
        public readonly Dictionary<string, byte[]> Content = new();
        public readonly string DriveId = "drive-1";
        public JsonObject Root;

        public GraphStore(string dataFile)
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            User = (JsonObject)data["user"].DeepClone();
            People.Add(User);
            People.AddRange(data["people"].AsArray().Select(p => new JsonObject { ["id"] = p["id"].DeepClone(), ["displayName"] = p["displayName"].DeepClone(), ["mail"] = p["email"].DeepClone() }));
            foreach (var group in data["groups"].AsArray())
            {
                Groups.Add(new JsonObject { ["id"] = group["id"].DeepClone(), ["displayName"] = group["displayName"].DeepClone(), ["description"] = group["description"].DeepClone(), ["groupTypes"] = new JsonArray("Unified"), ["members"] = group["members"].DeepClone() });
            }
            foreach (var list in data["todoLists"].AsArray())
            {
                TodoLists.Add(new JsonObject { ["id"] = list["id"].DeepClone(), ["displayName"] = list["displayName"].DeepClone(), ["wellknownListName"] = list["wellknownListName"].DeepClone() });
                foreach (var task in list["tasks"].AsArray())
                {
                    TodoTasks.Add(NewTodoTask((string)list["id"], new JsonObject { ["title"] = task["title"].DeepClone(), ["status"] = task["status"].DeepClone(), ["dueDateTime"] = DateTimeTimeZone(DateTime.UtcNow.Date.AddDays((double)task["dueInDays"])) }));
                }
            }
            var hour = DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour);
            foreach (var e in data["events"].AsArray())
            {
                var start = hour.AddHours((double)e["startInHours"]);
                Events.Add(new JsonObject
                {
                    ["id"] = NewId(), ["subject"] = e["subject"].DeepClone(), ["createdDateTime"] = Now(), ["lastModifiedDateTime"] = Now(),
                    ["body"] = new JsonObject { ["contentType"] = "html", ["content"] = $"<html><body><p>{e["subject"]}</p></body></html>" },
                    ["start"] = DateTimeTimeZone(start), ["end"] = DateTimeTimeZone(start.AddHours((double)e["hours"])),
                    ["organizer"] = Address(User), ["isOnlineMeeting"] = false,
                    ["attendees"] = new JsonArray(e["attendees"].AsArray().Select(name => (JsonNode)Attendee(People.First(p => (string)p["displayName"] == (string)name))).ToArray())
                });
            }
            Root = new JsonObject { ["id"] = "root", ["name"] = "root", ["folder"] = new JsonObject(), ["createdDateTime"] = Now(), ["webUrl"] = "https://contoso-my.sharepoint.example/personal/Documents" };
        }

        public static string NewId() => Guid.NewGuid().ToString("N");
        public static string Now() => DateTimeOffset.UtcNow.ToString("o");
        /// <summary>
        /// Times are always written in UTC, and no endpoint reads a Prefer: outlook.timezone
        /// header, whereas Graph then gives event times in the zone asked for.
        /// </summary>
        public static JsonObject DateTimeTimeZone(DateTime utc) => new() { ["dateTime"] = utc.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), ["timeZone"] = "UTC" };
        public static JsonObject Address(JsonObject person) => new() { ["emailAddress"] = new JsonObject { ["name"] = person["displayName"].DeepClone(), ["address"] = person["mail"].DeepClone() } };
        private static JsonObject Attendee(JsonObject person) => new() { ["type"] = "required", ["status"] = new JsonObject { ["response"] = "none" }, ["emailAddress"] = Address(person)["emailAddress"].DeepClone() };

        public JsonObject NewTodoTask(string listId, JsonObject task)
        {
            task["id"] = NewId();
            task["listId"] = listId;
            task["createdDateTime"] = Now();
            task["lastModifiedDateTime"] = Now();
            task["bodyLastModifiedDateTime"] = Now();
            task["status"] ??= "notStarted";
            task["body"] ??= new JsonObject { ["contentType"] = "text", ["content"] = "" };
            return task;
        }

        /// <summary>Resolves a Planner order hint "previous next!" (either may be empty) into a hint that sorts
        /// (ordinal) after previous and before next, as Graph does, without looking at the other siblings;
        /// both empty puts it first among the siblings.</summary>
        public static string OrderHint(string hint, IEnumerable<string> siblings)
        {
            var parts = (hint ?? "").TrimEnd('!', ' ').Split(' ', 2);
            string previous = parts[0], next = parts.Length > 1 ? parts[1].Trim() : "";
            var sorted = siblings.Where(s => !string.IsNullOrEmpty(s)).OrderBy(s => s, StringComparer.Ordinal).ToList();
            if (next != "" && string.CompareOrdinal(next, previous) <= 0)
            {
                next = "";
            }
            if (previous == "" && next == "")
            {
                next = sorted.FirstOrDefault() ?? "";
            }

            // Digits and capitals only, so that hints sort alike ordinally and by culture
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var result = new StringBuilder();
            bool bounded = next != "";
            for (int i = 0; ; i++)
            {
                int low = i < previous.Length ? digits.IndexOf(previous[i]) : -1;
                int high = bounded && i < next.Length ? digits.IndexOf(next[i]) : digits.Length;
                if (high - low > 1)
                {
                    return result.Append(digits[(low + high) / 2]).ToString();
                }
                var kept = digits[Math.Max(low, 0)];
                result.Append(kept);
                bounded &= i < next.Length && next[i] == kept;
            }
        }
    }

    public static class Graph
    {
        private static readonly object gate = new();

        private static IResult Collection(IEnumerable<JsonNode> items) => Results.Json(new JsonObject { ["value"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) });
        /// <summary>
        /// An absent object gives 404 with an empty body, while Graph answers with a JSON error
        /// object holding a code and a message.
        /// </summary>
        private static IResult One(JsonNode item) => item == null ? Results.NotFound() : Results.Json(item.DeepClone());
        private static async Task<JsonObject> Body(HttpRequest request) => (JsonObject)await JsonNode.ParseAsync(request.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        private static void Merge(JsonObject target, JsonObject patch)
        {
            foreach (var (key, value) in patch.ToList())
            {
                target[key] = value?.DeepClone();
            }
            target["lastModifiedDateTime"] = GraphStore.Now();
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/v1.0/me", (GraphStore s) => One(s.User));

            // Calendar
            app.MapGet("/v1.0/me/events/{id}", (GraphStore s, string id) => One(s.Events.Find(e => (string)e["id"] == id)));
            // All matching events come back in one response with no @odata.nextLink, whereas Graph
            // pages calendarView results.
            app.MapGet("/v1.0/me/calendarView", (GraphStore s, DateTime startDateTime, DateTime endDateTime) =>
                Collection(s.Events.Where(e => DateTime.Parse((string)e["start"]["dateTime"]) < endDateTime.ToUniversalTime() && DateTime.Parse((string)e["end"]["dateTime"]) > startDateTime.ToUniversalTime())));
            app.MapPatch("/v1.0/me/events/{id}", async (GraphStore s, string id, HttpRequest request) =>
            {
                var patch = await Body(request);
                lock (gate)
                {
                    var e = s.Events.Find(e => (string)e["id"] == id);
                    if (e == null) return Results.NotFound();
                    Merge(e, patch);
                    return One(e);
                }
            });
            // The answer is 202 even for an id matching no event, and no cancellation mail is
            // recorded. Graph answers 404 for an unknown event and sends the cancellation to the
            // attendees.
            app.MapPost("/v1.0/me/events/{id}/cancel", (GraphStore s, string id) =>
            {
                lock (gate) s.Events.RemoveAll(e => (string)e["id"] == id);
                return Results.Accepted();
            });
            // The event id is not checked, so an attachment is stored for any id, whereas Graph
            // answers 404 for an event that does not exist.
            app.MapPost("/v1.0/me/events/{id}/attachments", async (GraphStore s, string id, HttpRequest request) =>
            {
                var attachment = await Body(request);
                attachment["id"] = GraphStore.NewId();
                attachment["eventId"] = id;
                lock (gate) s.Attachments.Add(attachment);
                return Results.Json(attachment, statusCode: 201);
            });

            // Mail
            app.MapPost("/v1.0/me/sendMail", async (GraphStore s, HttpRequest request) =>
            {
                // saveToSentItems is ignored and every message is kept, whereas Graph keeps a Sent
                // Items copy only when that flag is not false.
                var message = (JsonObject)(await Body(request))["message"].DeepClone();
                message["id"] = GraphStore.NewId();
                message["sentDateTime"] = GraphStore.Now();
                message["from"] = GraphStore.Address(s.User);
                lock (gate) s.Messages.Add(message);
                return Results.Accepted();
            });

            // Groups and teams
            app.MapGet("/v1.0/groups", (GraphStore s) => Collection(s.Groups.Select(g => { var c = (JsonObject)g.DeepClone(); c.Remove("members"); return c; })));
            app.MapGet("/v1.0/teams/{id}", (GraphStore s, string id) =>
            {
                var g = s.Groups.Find(g => (string)g["id"] == id);
                return g == null ? Results.NotFound() : One(new JsonObject { ["id"] = id, ["displayName"] = g["displayName"].DeepClone(), ["description"] = g["description"].DeepClone() });
            });
            app.MapGet("/v1.0/teams/{id}/members", (GraphStore s, string id) =>
            {
                var g = s.Groups.Find(g => (string)g["id"] == id);
                // Each call gives every member a fresh membership id, where Graph's ids stay the
                // same between calls.
                return g == null ? Results.NotFound() : Collection(g["members"].AsArray().Select(m => s.People.First(p => (string)p["id"] == (string)m)).Select(p => new JsonObject
                {
                    ["@odata.type"] = "#microsoft.graph.aadUserConversationMember", ["id"] = GraphStore.NewId(), ["userId"] = p["id"].DeepClone(),
                    ["displayName"] = p["displayName"].DeepClone(), ["email"] = p["mail"].DeepClone(), ["roles"] = new JsonArray()
                }));
            });

            // To Do
            app.MapGet("/v1.0/me/todo/lists", (GraphStore s) => Collection(s.TodoLists));
            app.MapGet("/v1.0/me/todo/lists/{id}/tasks", (GraphStore s, string id) => Collection(s.TodoTasks.Where(t => (string)t["listId"] == id)));
            app.MapPost("/v1.0/me/todo/lists/{id}/tasks", async (GraphStore s, string id, HttpRequest request) =>
            {
                var task = s.NewTodoTask(id, await Body(request));
                lock (gate) s.TodoTasks.Add(task);
                return Results.Json(task, statusCode: 201);
            });

            MapPlanner(app);
            MapDrive(app);
        }

        private static void MapPlanner(WebApplication app)
        {
            app.MapGet("/v1.0/me/planner/plans", (GraphStore s) => Collection(s.Plans));
            app.MapPost("/v1.0/planner/plans", async (GraphStore s, HttpRequest request) =>
            {
                var plan = await Body(request);
                plan["id"] = GraphStore.NewId();
                plan["createdDateTime"] = GraphStore.Now();
                plan["createdBy"] = new JsonObject { ["user"] = new JsonObject { ["id"] = s.User["id"].DeepClone() } };
                lock (gate) s.Plans.Add(plan);
                return Results.Json(plan, statusCode: 201);
            });
            app.MapGet("/v1.0/planner/plans/{id}", (GraphStore s, string id) => One(s.Plans.Find(p => (string)p["id"] == id)));
            app.MapGet("/v1.0/planner/plans/{id}/tasks", (GraphStore s, string id) => Collection(s.Tasks.Where(t => (string)t["planId"] == id)));
            app.MapGet("/v1.0/planner/plans/{id}/buckets", (GraphStore s, string id) => Collection(s.Buckets.Where(b => (string)b["planId"] == id)));

            foreach (var (kind, list) in new[] { ("buckets", (Func<GraphStore, List<JsonObject>>)(s => s.Buckets)), ("tasks", s => s.Tasks) })
            {
                app.MapPost($"/v1.0/planner/{kind}", async (GraphStore s, HttpRequest request) =>
                {
                    var item = await Body(request);
                    lock (gate)
                    {
                        item["id"] = GraphStore.NewId();
                        item["createdDateTime"] = GraphStore.Now();
                        item["@odata.etag"] = "W/\"" + GraphStore.NewId() + "\"";
                        if (kind == "tasks") item["percentComplete"] ??= 0;
                        item["orderHint"] = GraphStore.OrderHint((string)item["orderHint"], list(s).Where(o => (string)o["planId"] == (string)item["planId"]).Select(o => (string)o["orderHint"]));
                        list(s).Add(item);
                    }
                    return Results.Json(item, statusCode: 201);
                });
                app.MapGet($"/v1.0/planner/{kind}/{{id}}", (GraphStore s, string id) => One(list(s).Find(o => (string)o["id"] == id)));
                // A Prefer: return=representation header is ignored, so success is always 204,
                // whereas Graph then answers 200 with the updated object.
                app.MapPatch($"/v1.0/planner/{kind}/{{id}}", async (GraphStore s, string id, HttpRequest request) =>
                {
                    var patch = await Body(request);
                    lock (gate)
                    {
                        var item = list(s).Find(o => (string)o["id"] == id);
                        if (item == null) return Results.NotFound();
                        if (IfMatchRefused(item, request) is { } refused) return refused;
                        patch["@odata.etag"] = "W/\"" + GraphStore.NewId() + "\"";
                        if (patch["orderHint"] != null)
                        {
                            patch["orderHint"] = GraphStore.OrderHint((string)patch["orderHint"], list(s).Where(o => o != item && (string)o["planId"] == (string)item["planId"]).Select(o => (string)o["orderHint"]));
                        }
                        Merge(item, patch);
                    }
                    return Results.NoContent();
                });
                app.MapDelete($"/v1.0/planner/{kind}/{{id}}", (GraphStore s, string id, HttpRequest request) =>
                {
                    lock (gate)
                    {
                        var item = list(s).Find(o => (string)o["id"] == id);
                        if (item == null) return Results.NotFound();
                        if (IfMatchRefused(item, request) is { } refused) return refused;
                        list(s).Remove(item);
                        return Results.NoContent();
                    }
                });
            }
        }

        /// <summary>Planner changes and deletes an object only with If-Match of its current @odata.etag: 400 without one, 412 on another</summary>
        private static IResult IfMatchRefused(JsonObject item, HttpRequest request)
        {
            var ifMatch = request.Headers.IfMatch.ToString();
            return ifMatch == "" ? Results.BadRequest() : ifMatch != (string)item["@odata.etag"] ? Results.StatusCode(412) : null;
        }

        private static JsonObject DriveItemJson(GraphStore s, JsonObject item, HttpRequest request)
        {
            var json = (JsonObject)item.DeepClone();
            if (item["file"] != null)
            {
                json["@microsoft.graph.downloadUrl"] = $"{request.Scheme}://{request.Host}/download/{item["id"]}";
            }
            return json;
        }

        private static IEnumerable<JsonObject> Children(GraphStore s, string id) => s.Items.Where(i => (string)i["parentReference"]["id"] == id);

        private static JsonObject NewItem(GraphStore s, string parentId, JsonObject item)
        {
            var behaviour = (string)item["@microsoft.graph.conflictBehavior"] ?? "fail";
            item.Remove("@microsoft.graph.conflictBehavior");
            var name = (string)item["name"];
            var existing = Children(s, parentId).FirstOrDefault(c => (string)c["name"] == name);
            if (existing != null)
            {
                if (behaviour == "fail") return null;
                if (behaviour == "replace") s.Items.Remove(existing);
                for (int n = 1; behaviour == "rename" && Children(s, parentId).Any(c => (string)c["name"] == name); n++)
                {
                    name = $"{item["name"]} {n}";
                }
            }
            var id = GraphStore.NewId();
            item["id"] = id;
            item["name"] = name;
            item["eTag"] = GraphStore.NewId();
            item["createdDateTime"] = GraphStore.Now();
            item["lastModifiedDateTime"] = GraphStore.Now();
            item["parentReference"] = new JsonObject { ["driveId"] = s.DriveId, ["id"] = parentId };
            item["webUrl"] = $"{s.Root["webUrl"]}/{Uri.EscapeDataString(name)}";
            if (item["folder"] == null) item["file"] ??= new JsonObject();
            s.Items.Add(item);
            return item;
        }

        private static void MapDrive(WebApplication app)
        {
            // As Graph does, the root only with $expand=root, and its children only with root($expand=children)
            app.MapGet("/v1.0/me/drive", (GraphStore s, HttpRequest request) =>
            {
                lock (gate)
                {
                    var expand = request.Query["$expand"].ToString();
                    var drive = new JsonObject { ["id"] = s.DriveId, ["driveType"] = "business" };
                    if (expand.StartsWith("root"))
                    {
                        var root = (JsonObject)s.Root.DeepClone();
                        if (expand.Contains("children")) root["children"] = new JsonArray(Children(s, "root").Select(c => (JsonNode)DriveItemJson(s, c, request)).ToArray());
                        drive["root"] = root;
                    }
                    return Results.Json(drive);
                }
            });

            // A drive item's download URL is pre-authenticated, as Graph's are: no token needed
            app.MapGet("/download/{id}", (GraphStore s, string id) =>
                s.Content.TryGetValue(id, out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());

            // The {drive} segment is not checked, so any drive id reaches the one store, where
            // Graph answers 404 for an unknown drive.
            app.MapMethods("/v1.0/drives/{drive}/items/{**path}", new[] { "GET", "POST", "PUT", "DELETE" }, async (GraphStore s, string path, HttpRequest request) =>
            {
                // {id}, {id}/children, {id}/content, {id}/createLink, {parentId}:/{name}:/content
                var byPath = path.Split(":/");
                var segments = byPath[0].Split('/');
                var id = segments[0];
                var action = byPath.Length == 3 ? "content" : segments.ElementAtOrDefault(1);
                var body = request.Method is "POST" ? await Body(request) : null;
                byte[] upload = null;
                if (request.Method == "PUT")
                {
                    using var ms = new MemoryStream();
                    await request.Body.CopyToAsync(ms);
                    upload = ms.ToArray();
                }
                lock (gate)
                {
                    // A request by path for a name not in the parent creates an empty item
                    // whatever the method. A GET or DELETE then leaves that item behind, where
                    // Graph answers 404 and creates nothing.
                    if (byPath.Length == 3)
                    {
                        var name = byPath[1];
                        id = (string)(Children(s, id).FirstOrDefault(c => (string)c["name"] == name)
                            ?? NewItem(s, id, new JsonObject { ["name"] = name }))["id"];
                    }
                    var item = id == "root" ? s.Root : s.Items.Find(i => (string)i["id"] == id);
                    if (item == null) return Results.NotFound();
                    switch (request.Method, action)
                    {
                        case ("GET", null):
                            return Results.Json(DriveItemJson(s, item, request));
                        case ("GET", "children"):
                            return Results.Json(new JsonObject { ["value"] = new JsonArray(Children(s, id).Select(c => (JsonNode)DriveItemJson(s, c, request)).ToArray()) });
                        case ("GET", "content"):
                            return s.Content.TryGetValue(id, out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound();
                        case ("POST", "children"):
                            var created = NewItem(s, id, body);
                            return created == null ? Results.Conflict() : Results.Json(DriveItemJson(s, created, request), statusCode: 201);
                        // A new file uploaded by path gets 200 here, while Graph answers 201
                        // Created for a new file.
                        case ("PUT", "content"):
                            var ifMatch = request.Headers.IfMatch.ToString();
                            if (ifMatch != "" && ifMatch != (string)item["eTag"]) return Results.StatusCode(412);
                            s.Content[id] = upload;
                            item["size"] = upload.Length;
                            item["eTag"] = GraphStore.NewId();
                            item["lastModifiedDateTime"] = GraphStore.Now();
                            return Results.Json(DriveItemJson(s, item, request));
                        // Every call makes a new link with 201, whereas Graph returns an existing
                        // link of the same type and scope with 200.
                        case ("POST", "createLink"):
                            return Results.Json(new JsonObject
                            {
                                ["id"] = GraphStore.NewId(), ["roles"] = new JsonArray("read"),
                                ["link"] = new JsonObject { ["type"] = body["type"]?.DeepClone(), ["scope"] = body["scope"]?.DeepClone(), ["webUrl"] = $"{item["webUrl"]}?share={GraphStore.NewId()}" }
                            }, statusCode: 201);
                        // If-Match is not read here, whereas Graph answers 412 to a delete whose
                        // If-Match differs from the item's current eTag.
                        case ("DELETE", null):
                            var gone = new List<string> { id };
                            for (int i = 0; i < gone.Count; i++) gone.AddRange(Children(s, gone[i]).Select(c => (string)c["id"]));
                            s.Items.RemoveAll(i => gone.Contains((string)i["id"]));
                            return Results.NoContent();
                    }
                    return Results.NotFound();
                }
            });
        }
    }
}
