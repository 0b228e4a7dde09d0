/*
 * Drives the app through the host Phone against the in-process API server and checks what reaches
 * the server and local storage: events sent at once or queued offline, a ticket completed offline
 * and uploaded on Sync, which tracking config fires, when unsent data is reported, how a re-fetch
 * merges with local progress, and how images are re-posted. SignedIn gives each test a fresh phone
 * that is logged in with a GPS fix. Server, SeedWorkOrder and SeedLocation read the server's JSON
 * under a lock on its data object. Ui runs reads and calls on the app's UI thread.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TelviRia.ApiServer;
using TelviRia.Host;
using TelviRia.Models.Api;
using TelviRia.Models.Bradezo;
using TelviRia.Services.Api;
using TelviRia.Services.EmailService;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.Tests;

public class EventsAndUploadTests
{
    /// <summary>
    /// One temp file is shared by every test in the class as the source for "photo" commands.
    /// </summary>
    static readonly string Photo = Path.Combine(Path.GetTempPath(), "telviria-upload-photo.png");

    /// <summary>
    /// The static constructor writes the fixed image bytes before any test first uses Photo,
    /// overwriting a file left from an earlier run.
    /// </summary>
    static EventsAndUploadTests() => File.WriteAllBytes(Photo, Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAYAAACp8Z5+AAAAEklEQVR42mP438OwABkzkC4AAKkoIrEBP+BTAAAAAElFTkSuQmCC"));

    /// <summary>
    /// The interval is written into the server's tracktravel config before the app logs in. The GPS
    /// fix comes before Login so the login event can carry 40.1/-75.2, which the first test
    /// asserts.
    /// </summary>
    static Phone SignedIn(int? trackTravelInterval = null)
    {
        var phone = Phone.Start();
        if (trackTravelInterval is { } i)
            lock (phone.Api!.Data())
                phone.Api.Data()["eventConfigs"]!.AsArray().First(c => (string?)c!["eventType"] == "tracktravel")!["interval"] = i;
        phone.Run("gps 40.1 -75.2");
        phone.Run("click Login");
        phone.Run("click Skip");
        return phone;
    }

    /// <summary>
    /// Resolves from the app's own container, so tests see the same service instances the screens
    /// use; it throws if T is not registered.
    /// </summary>
    static T S<T>(Phone phone) where T : notnull => phone.App.Services.GetRequiredService<T>();
    /// <summary>
    /// Blocks the test thread until read has run on the UI thread, where the app's storage is
    /// changed.
    /// </summary>
    static T Ui<T>(Phone phone, Func<T> read) => phone.Ui.Invoke(read);

    static JsonObject[] Server(Phone phone, Func<JsonObject, JsonNode?> select)
    {
        // A selector that finds nothing gives an empty array. Each object is deep-cloned inside
        // the lock, so assertions see a snapshot that later server writes cannot change. AsArray
        // throws if the selected node is not an array.
        lock (phone.Api!.Data()) return (select(phone.Api.Data()) ?? new JsonArray()).AsArray().Select(n => n!.DeepClone().AsObject()).ToArray();
    }

    /// <summary>
    /// Single throws unless exactly one work order under key "101" has this pk.
    /// </summary>
    static JsonNode? SeedWorkOrder(JsonObject data, int pk) =>
        data["workOrders"]!["101"]!.AsArray().Single(w => (int?)w!["workOrderPk"] == pk);

    /// <summary>
    /// Flattens every ticket's locations under key "101" and expects exactly one with the pk.
    /// </summary>
    static JsonNode? SeedLocation(JsonObject data, int pk) => data["workOrders"]!["101"]!.AsArray()
        .SelectMany(w => w!["workOrderTickets"]!.AsArray()).SelectMany(t => t!["workOrderTicketLocations"]!.AsArray())
        .Single(l => (int?)l!["workOrderTicketLocationPk"] == pk);

    static IEnumerable<WorkOrderTicketLocation> Locations(IStorageService storage) =>
        storage.WorkOrders.SelectMany(w => w.WorkOrderTickets).SelectMany(t => t.WorkOrderTicketLocations);

    [Fact]
    public void AfterSignInLoginAndTrackTravelCarryTheGpsFixAndOfflineEventsWaitForTheNextSync()
    {
        // An interval of 1 makes tracktravel fire soon enough for Wait.Until.
        using var phone = SignedIn(trackTravelInterval: 1);
        var sent = Server(phone, d => d["events"]);
        // Assigning inside the predicate leaves sent holding the snapshot that first contained a
        // tracktravel event.
        Wait.Until(() => (sent = Server(phone, d => d["events"])).Any(e => (string?)e["eventTypePK"] == "tracktravel"));
        // The first event the server got is the login, carrying technician 101 and the fix's
        // latitude.
        Assert.Equal<(string?, int?, double?)>(("login", 101, 40.1), ((string?)sent[0]["eventTypePK"], (int?)sent[0]["technicianPK"], (double?)sent[0]["latitude"]));
        Assert.Contains(sent, e => (string?)e["eventTypePK"] == "tracktravel" && (double?)e["longitude"] == -75.2);

        phone.Run("offline");
        phone.Run("gps 41.5 -76.5");
        var storage = S<IStorageService>(phone);
        // IsUploaded != true counts both null and false as not uploaded. The new fix's latitude
        // 41.5 marks an event created while offline.
        Wait.Until(() => Ui(phone, () => storage.Events.Any(e => e.IsUploaded != true && e.Latitude == 41.5)));
        var queued = Ui(phone, () => storage.Events.Where(e => e.IsUploaded != true).ToList());
        Assert.Equal<(string, double?)>(("tracktravel", 41.5), (queued[^1].EventTypePK, queued[^1].Latitude));
        DateTime[] OnServer() => Server(phone, d => d["events"]).Select(e => (DateTime)e["timestamp"]!).ToArray();
        // Events are matched by timestamp: no queued event may already be on the server.
        Assert.DoesNotContain(OnServer(), queued.Select(e => e.Timestamp).Contains);

        phone.Run("online");
        phone.Run("click Sync");
        // Sync marks the same queued objects uploaded, and every queued timestamp then appears
        // among the server's.
        Assert.All(queued, e => Assert.True(e.IsUploaded));
        Assert.Subset(OnServer().ToHashSet(), queued.Select(e => e.Timestamp).ToHashSet());
    }

    [Fact]
    public void TicketStartedSyncedThenCompletedOfflineGoesUpOnSyncWithLocationsUsageImageAndItsCommuteAndStaysUploaded()
    {
        using var phone = SignedIn();
        // The first pass starts travel with 1200 start miles and syncs while online. The second
        // pass opens a location, enters temperature 70 and usage 9, and adds a photo through the
        // button whose icon glyph is shown as <E412>. After going offline, it completes the work
        // order and types 1234 end miles.
        foreach (var command in new[] { "tap 2", "tap 1", "click Confirm", "type 1200 into Start miles", "click Start Travel", "back", "back",
                     "click Sync", "tap 2", "tap 1",
                     "click Locations", "tap 1", "click Confirm", "type 70 into Temperature", "tap 1", "type 9 into EditUsageEntry",
                     "click Save", "click Images", $"photo {Photo}", "click <E412>", "back", "click Complete", "offline", "back",
                     "click Complete Work Order", "click Continue", "click Complete", "type 1234 into End miles" })
            phone.Run(command);
        // Locally the ticket already shows Completed in the first row before anything is sent.
        Assert.Contains("1. Riverside Golf Club | Completed | WO-5002-1", phone.Run("click End Travel"));
        phone.Run("back");
        phone.Run("back");
        phone.Run("online");
        var storage = S<IStorageService>(phone);
        // While offline work is waiting, the app reports unsent data. Nothing has been sent yet,
        // so the server has no endjob event.
        Assert.True(S<IWorkOrderQueryService>(phone).HasUnsentData());
        int EndJobs() => Server(phone, d => d["events"]).Count(e => (string?)e["eventTypePK"] == "endjob");
        Assert.Equal(0, EndJobs());
        var ticketOnServer = Server(phone, d => SeedWorkOrder(d, 5002)!["workOrderTickets"])[0];
        // The server still has the ticket InProgress and the one commute from the first Sync, with
        // endMiles 0.
        Assert.Equal<(string?, double?)>(("InProgress", 0), ((string?)ticketOnServer["jobStatus"],
            (double?)Assert.Single(Server(phone, d => SeedWorkOrder(d, 5002)!["workOrderCommutes"]))["endMiles"]));

        phone.Run("click Sync");
        // One Sync sends the endjob event once, completes the ticket, and fills the same commute:
        // ticket 7004, 1200 start and 1234 end miles.
        Assert.Equal(1, EndJobs());
        Assert.Equal("Completed", (string?)Server(phone, d => SeedWorkOrder(d, 5002)!["workOrderTickets"])[0]["jobStatus"]);
        var commute = Assert.Single(Server(phone, d => SeedWorkOrder(d, 5002)!["workOrderCommutes"]));
        Assert.Equal<(int?, double?, double?)>((7004, 1200, 1234), ((int?)commute["workOrderTicketPk"], (double?)commute["startMiles"], (double?)commute["endMiles"]));
        // These reads go to the live server nodes, not clones, so they stay inside the lock.
        lock (phone.Api!.Data())
        {
            var location = SeedLocation(phone.Api.Data(), 8008)!;
            Assert.Equal<(string?, decimal?)>(("Completed", 70m), ((string?)location["workingStatus"], (decimal?)location["temperature"]));
            Assert.Equal(9m, (decimal?)location["workOrderTicketLocationProducts"]![0]!["usedQuantity"]);
            Assert.Single(location["workOrderTicketLocationImages"]!.AsArray());
        }
        // Locally the ticket and its location are marked uploaded. The stored commute takes the
        // server's pk, which is what keeps a later Sync from posting it again.
        var ticket = storage.WorkOrders.SelectMany(w => w.WorkOrderTickets).Single(t => t.WorkOrderTicketPk == 7004);
        Assert.Equal<(string?, bool)>(("Completed", true), (ticket.JobStatus, ticket.IsUploaded));
        Assert.True(ticket.WorkOrderTicketLocations.Single(l => l.WorkOrderTicketLocationPk == 8008).IsUploaded);
        Assert.Equal((int?)commute["workOrderCommutePk"], storage.WorkOrders.Single(w => w.WorkOrderPk == 5002).WorkOrderCommutes.Single().WorkOrderCommutePk);
        Assert.False(S<IWorkOrderQueryService>(phone).HasUnsentData());

        // A second Sync must not duplicate the commute or the image.
        phone.Run("click Sync");
        Assert.Single(Server(phone, d => SeedWorkOrder(d, 5002)!["workOrderCommutes"]));
        Assert.Single(Server(phone, d => SeedLocation(d, 8008)!["workOrderTicketLocationImages"]));
    }

    [Fact]
    public void TrackingTakesTheWorkTypesActiveConfigBeforeTheGeneralOneAndNoneForInactiveOrUnknownTypesUntilStopped()
    {
        using var phone = SignedIn();
        var storage = S<IStorageService>(phone);
        // Storage gets a general trackjob config at 60 s, a trackjob config for work type 4 at 1
        // s, and an inactive smartflow config.
        Ui(phone, () => storage.EventConfigs =
        [
            new() { EventTypePk = 8, EventType = "trackjob", Interval = 60, IsActive = true },
            new() { EventTypePk = 8, EventType = "trackjob", WorkTypePk = 4, Interval = 1, IsActive = true },
            new() { EventTypePk = 10, EventType = "smartflow", Interval = 1, IsActive = false },
        ]);
        var fired = new List<string>();
        // Four trackers: (trackjob, 4) should use its 1 s config; (trackjob, 1) falls back to the
        // 60 s one; the inactive smartflow and the unknown type should get none. The ticket pk
        // 7002 comes back on each fired event.
        var services = new[] { ("trackjob", 4), ("trackjob", 1), ("smartflow", 4), ("unknown", 4) }.Select(t =>
        {
            var events = new EventsService(phone.Gps, storage, S<IApiService>(phone));
            events.EventFired += (_, e) => fired.Add($"{e.EventTypePK} {t.Item2} {e.WorkOrderTicketPK}");
            // The returned task is not awaited; tracking is left running on the UI thread.
            Ui(phone, () => events.StartTrackingAsync(t.Item1, t.Item2, 5001, 7002));
            return events;
        }).ToList();

        Wait.Until(() => Ui(phone, () => fired.Count > 0));
        phone.Run("wait 1.2");
        // After the first event plus 1.2 s, only the work-type-4 tracker has fired. The 60 s
        // general config cannot tick in that time, and the other two never do.
        Assert.Equal(["trackjob 4 7002"], fired.Distinct());
        foreach (var events in services)
            Ui(phone, events.StopTrackingAsync).Wait();
        var count = fired.Count;
        phone.Run("wait 1.2");
        // No event fires in the 1.2 s after all trackers are stopped.
        Assert.Equal(count, fired.Count);
    }

    [Fact]
    public void UnsentDataIsAQueuedEventOrAStartedTicketOrLocationNotYetUploaded()
    {
        using var phone = SignedIn();
        var query = S<IWorkOrderQueryService>(phone);
        var storage = S<IStorageService>(phone);
        // All steps run in one UI-thread call. Invoke needs a value, hence the return 0.
        Ui(phone, () =>
        {
            Assert.False(query.HasUnsentData());
            var ticket = storage.WorkOrders[0].WorkOrderTickets[0];
            // A location whose WorkingStatus is "Incomplete" and which is not uploaded counts as
            // unsent.
            ticket.WorkOrderTicketLocations[0].WorkingStatus = "Incomplete";
            Assert.True(query.HasUnsentData());
            ticket.WorkOrderTicketLocations[0].IsUploaded = true;
            ticket.JobStatus = "Completed";
            // With the location uploaded, the Completed but not yet uploaded ticket still counts.
            Assert.True(query.HasUnsentData());
            ticket.IsUploaded = true;
            // Once both are uploaded nothing is unsent, until an event is queued in storage.
            Assert.False(query.HasUnsentData());
            storage.AddEvent(new Event { EventTypePK = Event.TYPE_LOGOUT, TechnicianPK = 101 });
            Assert.True(query.HasUnsentData());
            return 0;
        });
    }

    [Fact]
    public void ReSyncKeepsLocalProgressTheServerLacksTakesTheServersOwnAndKeepsTheUploadMarksOnDisk()
    {
        using var phone = SignedIn();
        var storage = S<IStorageService>(phone);
        Ui(phone, () =>
        {
            var workOrder = storage.WorkOrders.Single(w => w.WorkOrderPk == 5001);
            var (t7001, t7002) = (workOrder.WorkOrderTickets[0], workOrder.WorkOrderTickets[1]);
            (t7001.JobStatus, t7002.JobStatus, t7002.IsUploaded) = ("Incomplete", "Completed", true);
            var (l8001, l8002) = (t7001.WorkOrderTicketLocations[0], t7001.WorkOrderTicketLocations[1]);
            (l8001.WorkingStatus, l8001.Temperature) = ("Incomplete", 61m);
            (l8002.WorkingStatus, l8002.Temperature, l8002.IsUploaded) = ("Completed", 50m, true);
            workOrder.WorkOrderCommutes.Add(new WorkOrderCommute { WorkOrderTicketPk = 7001, StartMiles = 10 });
            return 0;
        });
        lock (phone.Api!.Data())
        {
            // The server alone moves 8002's temperature to 55 while keeping it Completed.
            var l8002 = SeedLocation(phone.Api.Data(), 8002)!;
            (l8002["workingStatus"], l8002["temperature"]) = ("Completed", 55);
        }

        var request = new GetWorkOrdersRequest { ServiceDate = DateTime.Today.ToString("yyyy-MM-dd"), TechnicianPK = 101 };
        // Re-fetches today's work orders for technician 101, as a sync does.
        Ui(phone, () => S<IApiService>(phone).GetWorkOrdersAsync(request)).Wait();

        // A second storage built from the saved data must show the same merge as the live one.
        var reloaded = new LocalStorageService(S<IEmailService>(phone));
        foreach (var stored in new[] { storage, reloaded })
        {
            var tickets = stored.WorkOrders.Single(w => w.WorkOrderPk == 5001).WorkOrderTickets;
            // Ticket status and upload marks are kept. Location 8001 keeps its local 61, and 8002
            // takes the server's 55 while staying uploaded. The local commute survives the
            // re-fetch.
            Assert.Equal<(string?, bool, string?, bool)>(("Incomplete", false, "Completed", true), (tickets[0].JobStatus, tickets[0].IsUploaded, tickets[1].JobStatus, tickets[1].IsUploaded));
            var locations = Locations(stored).ToDictionary(l => l.WorkOrderTicketLocationPk);
            Assert.Equal<(string?, decimal?, bool)>(("Incomplete", 61m, false), (locations[8001].WorkingStatus, locations[8001].Temperature, locations[8001].IsUploaded));
            Assert.Equal<(string?, decimal?, bool)>(("Completed", 55m, true), (locations[8002].WorkingStatus, locations[8002].Temperature, locations[8002].IsUploaded));
            Assert.Equal(10, stored.WorkOrders.Single(w => w.WorkOrderPk == 5001).WorkOrderCommutes.Single().StartMiles);
        }
    }

    [Fact]
    public void ALocationSentAgainPostsOnlyItsNewImages()
    {
        using var phone = SignedIn();
        var api = S<IApiService>(phone);
        var location = Locations(S<IStorageService>(phone)).Single(l => l.WorkOrderTicketLocationPk == 8003);
        // Location 8003 is completed with one image and sent. It is then marked not uploaded,
        // given a second image and sent again.
        location.WorkingStatus = "Completed";
        location.WorkOrderTicketLocationImages.Add(new WorkOrderTicketLocationImage { WorkOrderTicketLocationPk = 8003, Image = [1, 2] });

        Ui(phone, () => api.SendWorkOrderTicketLocationAsync(location)).Wait();
        location.IsUploaded = false;
        location.WorkOrderTicketLocationImages.Add(new WorkOrderTicketLocationImage { WorkOrderTicketLocationPk = 8003, Image = [3] });
        Ui(phone, () => api.SendWorkOrderTicketLocationAsync(location)).Wait();

        // The server holds two images, not three: the second send posts only the image without a
        // pk. Each local image has received its pk.
        Assert.Equal(2, Server(phone, d => SeedLocation(d, 8003)!["workOrderTicketLocationImages"]).Length);
        Assert.All(location.WorkOrderTicketLocationImages, i => Assert.NotNull(i.WorkOrderTicketLocationImagePk));
    }
}
