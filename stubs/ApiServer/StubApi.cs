// Stand-in for the back-end REST API that TelviRia's ApiService calls. The data are JSON trees seeded from
// seed.json: reads serve them, PUTs copy their fields onto the stored entity, POSTs add new ones.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelviRia.ApiServer;

public static class StubApi
{
    private static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

    public static WebApplication Start(string url = "http://127.0.0.1:0", string? dataFile = null)
    {
        dataFile ??= Path.Combine(Path.GetDirectoryName(typeof(StubApi).Assembly.Location)!, "seed.json");
        var data = JsonNode.Parse(File.ReadAllText(dataFile), NodeOptions,
            new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!.AsObject();

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(new Store(data));
        var app = builder.Build();

        app.Use(async (context, next) =>
        {
            var request = context.Request;
            if (request.Path.StartsWithSegments("/api") && !request.Headers.Authorization.ToString().StartsWith("Bearer "))
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            else
                await next();
            Console.WriteLine($"{request.Method} {request.Path}{request.QueryString} {context.Response.StatusCode}");
        });
        MapRoutes(app, data);

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The running server's data (e.g. to change an app property); lock it while changing it.</summary>
    public static JsonObject Data(this WebApplication app) => app.Services.GetRequiredService<Store>().Data;

    // Held through a record: a JsonObject service would be bound in place of the request bodies.
    private sealed record Store(JsonObject Data);

    private static void MapRoutes(WebApplication app, JsonObject data)
    {
        IEnumerable<JsonObject> WorkOrders() => data["workOrders"]!.AsObject().SelectMany(p => Objects(p.Value));
        IEnumerable<JsonObject> Tickets() => WorkOrders().SelectMany(w => Objects(w["workOrderTickets"]));
        IEnumerable<JsonObject> Locations() => Tickets().SelectMany(t => Objects(t["workOrderTicketLocations"]));
        IEnumerable<JsonObject> Commutes() => WorkOrders().SelectMany(w => Objects(w["workOrderCommutes"]));
        IResult Locked(Func<IResult> handler) { lock (data) return handler(); }
        IResult List(HttpContext context, string key, Func<JsonObject, bool>? where = null) =>
            Locked(() => JsonList(context, Objects(data[key]).Where(where ?? (_ => true))));
        IResult Put(IEnumerable<JsonObject> all, string key, int pk, JsonObject body) => Locked(() =>
        {
            if (Find(all, key, pk) is not { } stored) return Results.NotFound();
            Patch(stored, body);
            return Results.NoContent();
        });

        app.MapGet("files/{name}", (string name) => Locked(() => data["files"]?[name] is { } file
            ? Results.File(Convert.FromBase64String((string)file!), "image/png")
            : Results.NotFound()));

        app.MapGet("api/Technician", (HttpContext context, string? entraObjectID) =>
            Locked(() => JsonList(context, data["technicians"]![entraObjectID ?? ""] is JsonObject technician ? [technician] : [])));

        app.MapGet("api/WorkOrder/GetWorkOrders", (HttpContext context, string? serviceDate, int technicianPK, bool? includeImages) =>
            Locked(() => JsonList(context, Objects(data["workOrders"]![technicianPK.ToString()]).Select(workOrder =>
            {
                if (includeImages == true) return workOrder;
                var copy = workOrder.DeepClone().AsObject();
                foreach (var location in Objects(copy["workOrderTickets"]).SelectMany(t => Objects(t["workOrderTicketLocations"])))
                    location["workOrderTicketLocationImages"] = new JsonArray();
                return copy;
            }))));

        app.MapGet("api/ExitReason", (HttpContext context) => List(context, "exitReasons"));
        app.MapGet("api/Percipitation", (HttpContext context) => List(context, "precipitations"));
        app.MapGet("api/WindDirection", (HttpContext context) => List(context, "windDirections"));
        app.MapGet("api/EventConfig", (HttpContext context) => List(context, "eventConfigs"));
        app.MapGet("api/Problem/GetProblemByWorkTypePK/{pk:int}", (HttpContext context, int pk) =>
            List(context, "problems", p => (int?)p["workTypePk"] == pk));
        app.MapGet("api/AppProperty/GetAppPropertyByName", (HttpContext context, string? appPropertyName, bool? isActive) =>
            List(context, "appProperties", p => string.Equals((string?)p["name"], appPropertyName, StringComparison.OrdinalIgnoreCase)
                                                && (isActive == null || (bool?)p["isActive"] == isActive)));
        app.MapGet("api/Event/GetEventByWorkOrderTicket/{pk:int}", (HttpContext context, int pk) =>
            Locked(() => Find(Tickets(), "workOrderTicketPk", pk) == null
                ? Results.NotFound()
                : List(context, "events", e => (int?)e["workOrderTicketPK"] == pk)));

        app.MapPut("api/WorkOrderTicket/{pk:int}", (int pk, JsonObject body) =>
            Put(Tickets(), "workOrderTicketPk", pk, body));
        app.MapPut("api/WorkOrderTicketLocation/{pk:int}", (int pk, JsonObject body) =>
            Put(Locations(), "workOrderTicketLocationPk", pk, body));
        app.MapPut("api/WorkOrderTicketLocationProduct/{pk:int}", (int pk, JsonObject body) =>
            Put(Locations().SelectMany(l => Objects(l["workOrderTicketLocationProducts"])), "workOrderTicketLocationProductPk", pk, body));
        app.MapPut("api/WorkOrderCommute/{pk:int}", (int pk, JsonObject body) =>
            Put(Commutes(), "workOrderCommutePk", pk, body));

        app.MapPost("api/WorkOrderTicketLocationImage", (HttpContext context, JsonObject body) => Locked(() =>
        {
            var image = Patch(new JsonObject(NodeOptions), body);
            if (Find(Locations(), "workOrderTicketLocationPk", (int?)image["workOrderTicketLocationPk"]) is not { } location)
                return Results.NotFound();
            var images = Locations().SelectMany(l => Objects(l["workOrderTicketLocationImages"]));
            image["workOrderTicketLocationImagePk"] = NextPk(images, "workOrderTicketLocationImagePk");
            (location["workOrderTicketLocationImages"] ??= new JsonArray()).AsArray().Add(image);
            return Json(context, image);
        }));

        app.MapPost("api/WorkOrderCommute", (HttpContext context, JsonObject body) => Locked(() =>
        {
            var commute = Patch(new JsonObject(NodeOptions), body);
            var ticketPk = (int?)commute["workOrderTicketPk"];
            var workOrder = WorkOrders().FirstOrDefault(w => Find(Objects(w["workOrderTickets"]), "workOrderTicketPk", ticketPk) != null);
            if (workOrder == null) return Results.NotFound();
            commute["workOrderCommutePk"] = NextPk(Commutes(), "workOrderCommutePk");
            (workOrder["workOrderCommutes"] ??= new JsonArray()).AsArray().Add(commute);
            return Json(context, commute);
        }));

        app.MapPost("api/Event", (HttpContext context, JsonObject body) => Locked(() =>
        {
            var evt = Patch(new JsonObject(NodeOptions), body);
            data["events"]!.AsArray().Add(evt);
            return Json(context, evt);
        }));
    }

    private static IEnumerable<JsonObject> Objects(JsonNode? array) => array?.AsArray().Select(n => n!.AsObject()) ?? [];

    private static JsonObject? Find(IEnumerable<JsonObject> all, string key, int? pk) =>
        all.FirstOrDefault(o => (int?)o[key] == pk);

    private static int NextPk(IEnumerable<JsonObject> all, string key) => (all.Max(o => (int?)o[key]) ?? 0) + 1;

    private static JsonObject Patch(JsonObject target, JsonObject body)
    {
        foreach (var (key, value) in body)
            target[JsonNamingPolicy.CamelCase.ConvertName(key)] = value?.DeepClone();
        return target;
    }

    // Overlay links in the seed name the server as "{base}", since its port is only known once it runs.
    private static IResult Json(HttpContext context, JsonNode node) =>
        Results.Text(node.ToJsonString().Replace("{base}", $"{context.Request.Scheme}://{context.Request.Host}"), "application/json");

    private static IResult JsonList(HttpContext context, IEnumerable<JsonNode> nodes) =>
        Json(context, new JsonArray(nodes.Select(n => n.DeepClone()).ToArray()));
}
