/*
 * Exercises the ticket info page for ticket 7004: the start-travel and end-travel odometer sheets,
 * completing the ticket, and the page's facts and links. OnTicketInfo can seed the in-process
 * server's JSON before sign-in, so the app's first sync picks up the change. It returns the phone
 * undisposed together with the screen after Confirm. Server and ServerEvents read, under a lock,
 * the server's copy of technician 101's work orders and the uploaded events, which is how tests
 * check uploads. Sheet cuts a screen down to its bottom sheet so that page text cannot satisfy a
 * sheet assertion.
 */
using System.Text.Json.Nodes;
using TelviRia.ApiServer;
using TelviRia.Host;

namespace TelviRia.Tests;

public class TicketInfoTests
{
    // Signed in, ticket 7004 (work order 5002) started: the ticket info page with its start-travel sheet open.
    static (Phone, string) OnTicketInfo(Action<JsonObject>? seed = null)
    {
        var phone = Phone.Start();
        // Seeding comes before Login because the sync that follows sign-in is what brings the
        // seeded data into the app.
        if (seed != null) lock (phone.Api!.Data()) seed(phone.Api.Data());
        phone.Run("click Login");
        phone.Run("click Skip");
        // These taps pick the second work order and then its first ticket.
        phone.Run("tap 2");
        phone.Run("tap 1");
        return (phone, phone.Run("click Confirm"));
    }

    /// <summary>
    /// Flattens the named list across all of technician 101's work orders and returns the one entry
    /// whose key equals pk. Single throws on zero or several matches, which fails the test.
    /// </summary>
    static JsonObject Server(Phone phone, string list, string key, int pk)
    {
        lock (phone.Api!.Data())
            return phone.Api.Data()["workOrders"]!["101"]!.AsArray().SelectMany(w => w![list]?.AsArray() ?? [])
                .Single(x => (int?)x![key] == pk)!.AsObject();
    }

    static int ServerEvents(Phone phone, string type)
    {
        // Counts the uploaded events whose eventTypePK equals type, under the same lock the other
        // helpers take.
        lock (phone.Api!.Data()) return phone.Api.Data()["events"]!.AsArray().Count(e => (string?)e!["eventTypePK"] == type);
    }

    /// <summary>
    /// Returns the text from the first "sheet:" marker onward, or an empty string when no sheet is
    /// open. Tests compare with "" to assert that a sheet closed.
    /// </summary>
    static string Sheet(string screen) => screen.Contains("sheet:") ? screen[screen.IndexOf("sheet:")..] : "";

    /// <summary>
    /// Records 100 start miles, passes the incomplete-locations warning with Continue, then clicks
    /// choice (for example Complete or Incomplete) to reach the end-travel sheet.
    /// </summary>
    static string StartTravelAndOpenEndTravel(Phone phone, string choice)
    {
        phone.Run("type 100 into Start miles");
        phone.Run("click Start Travel");
        phone.Run("click Complete Work Order");
        phone.Run("click Continue");
        return phone.Run($"click {choice}");
    }

    [Fact]
    public void CompletingOnlineEndsTheJobUploadsTheTicketWithItsCommuteAtOnceAndTracksTravelAgain()
    {
        var (phone, s) = OnTicketInfo(d =>
        {
            // Setting interval to 1 on the trackjob and tracktravel configs makes tracking events
            // come soon enough to wait for.
            foreach (var config in d["eventConfigs"]!.AsArray().Where(c => (string?)c!["eventType"] is "trackjob" or "tracktravel"))
                config!["interval"] = 1;
        });
        // The discard variable exists only so the phone is disposed at the end of the test.
        using var _ = phone;
        Assert.Contains("== TicketInfoPage", s);
        Assert.Contains("Start Travel", Sheet(s));

        phone.Run("type 100 into Start miles");
        s = phone.Run("click Start Travel");
        Assert.Equal("", Sheet(s));
        foreach (var fact in new[] { "WO-5002-1", "InProgress", "2 Not Started", "Priya Shah", "555-0103", "Alex Rivera", "LIC-4471",
                     "Permit LA-2291", "4100 River Rd", "Harahan, LA 70123", "Back Nine", "entry \"Back Nine Ponds\"", "combo: Methoprene Pellets",
                     "Methoprene Pellets | Item MET-P5", "Check in at the pro shop", "[Show more]" })
            Assert.Contains(fact, s);

        s = Sheet(phone.Run("click Complete Work Order"));
        Assert.Contains("Some locations are not complete", s);
        s = Sheet(phone.Run("click Continue"));
        Assert.Contains("Complete Ticket", s);
        Assert.Contains("Alex Rivera", s);
        phone.Run("click Complete");
        phone.Run("type 130 into End miles");
        s = phone.Run("click End Travel");
        // These counts are taken right after End Travel, so later growth can only come from
        // tracking after the job ended.
        var (trackjobs, tracktravels) = (ServerEvents(phone, "trackjob"), ServerEvents(phone, "tracktravel"));

        Assert.Contains("== TicketsPage", s);
        Assert.Contains("1. Riverside Golf Club | Completed | WO-5002-1", s);
        var ticket = Server(phone, "workOrderTickets", "workOrderTicketPk", 7004);
        Assert.Equal("Completed", (string?)ticket["jobStatus"]);
        Assert.NotNull(ticket["jobTimestampEnd"]);
        var commute = Server(phone, "workOrderCommutes", "workOrderTicketPk", 7004);
        Assert.Equal((100.0, 130.0), ((double)commute["startMiles"]!, (double)commute["endMiles"]!));
        Assert.Equal(1, ServerEvents(phone, "endjob"));
        // Tracking goes back to travel, as after sign-in.
        Wait.Until(() => ServerEvents(phone, "tracktravel") > tracktravels);
        // No new trackjob events means job tracking stopped, while tracktravel keeps growing.
        Assert.Equal(trackjobs, ServerEvents(phone, "trackjob"));
        Assert.True(ServerEvents(phone, "tracktravel") > tracktravels);
    }

    [Fact]
    public void CompletingWhenTheServerFailsShowsTheErrorGoesBackAndLeavesTheTicketForTheNextSync()
    {
        var (phone, _) = OnTicketInfo();
        using var __ = phone;
        StartTravelAndOpenEndTravel(phone, "Incomplete");
        phone.Run("type 130 into End miles");
        // The server answers 500 to every commute until its list is mended.
        JsonNode WorkOrder() => phone.Api!.Data()["workOrders"]!["101"]!.AsArray().Single(w => (int?)w!["workOrderPk"] == 5002)!;
        // Because of the failed upload, the server keeps the ticket as NotStarted while the app
        // lists it as Incomplete.
        lock (phone.Api!.Data()) WorkOrder()["workOrderCommutes"] = new JsonObject();
        var s = phone.Run("click End Travel");

        Assert.Contains("Upload failed.", s);
        s = phone.Run("click OK");
        Assert.Contains("1. Riverside Golf Club | Incomplete | WO-5002-1", s);
        Assert.Equal("NotStarted", (string?)Server(phone, "workOrderTickets", "workOrderTicketPk", 7004)["jobStatus"]);

        // Restoring an array lets the next Sync upload the pending ticket and its commute, with
        // 130 end miles.
        lock (phone.Api!.Data()) WorkOrder()["workOrderCommutes"] = new JsonArray();
        phone.Run("back");
        Assert.DoesNotContain("== modal", phone.Run("click Sync"));
        Assert.Equal("Incomplete", (string?)Server(phone, "workOrderTickets", "workOrderTicketPk", 7004)["jobStatus"]);
        Assert.Equal(130, (double)Server(phone, "workOrderCommutes", "workOrderTicketPk", 7004)["endMiles"]!);
    }

    [Fact]
    public void StartTravelNeedsPositiveMilesAndIsAskedOnlyUntilRecorded()
    {
        var (phone, s) = OnTicketInfo();
        using var _ = phone;
        Assert.Contains("[Start Travel] (disabled)", s);
        Assert.Contains("Enter the odometer miles", s);
        // Each of these is refused: text that is not a number, zero, and a negative value.
        foreach (var bad in new[] { "abc", "0", "-5" })
            Assert.Contains("[Start Travel] (disabled)", phone.Run($"type {bad} into Start miles"));
        // 12.5 shows that decimal miles are accepted.
        s = phone.Run("type 12.5 into Start miles");
        Assert.DoesNotContain("(disabled)", Sheet(s));
        Assert.DoesNotContain("Enter the odometer miles", s);

        // Cancel closes the sheet without recording anything, so reopening the ticket asks again.
        phone.Run("click Cancel");
        phone.Run("back");
        Assert.Contains("Start Travel", Sheet(phone.Run("tap 1")));
        phone.Run("type 12.5 into Start miles");
        phone.Run("click Start Travel");
        phone.Run("back");
        // Once travel is recorded, reopening the ticket shows no sheet.
        s = phone.Run("tap 1");
        Assert.Contains("== TicketInfoPage", s);
        Assert.Equal("", Sheet(s));
    }

    [Fact]
    public void EndMilesMustBeAboveStartMiles()
    {
        var (phone, _) = OnTicketInfo();
        using var __ = phone;
        var s = StartTravelAndOpenEndTravel(phone, "Complete");
        Assert.Contains("[End Travel] (disabled)", s);
        // 99 is below the start and 100 equals it, so both are refused: end miles must be strictly
        // greater, and 100.5 passes.
        foreach (var bad in new[] { "99", "100" })
            Assert.Contains("End miles must be greater than start miles", phone.Run($"type {bad} into End miles"));
        s = phone.Run("type 100.5 into End miles");
        Assert.DoesNotContain("(disabled)", Sheet(s));
        Assert.DoesNotContain("must be greater", s);

        // Cancelling at End Travel leaves the server's ticket NotStarted.
        s = phone.Run("click Cancel");
        Assert.Contains("== TicketInfoPage", s);
        Assert.Equal("NotStarted", (string?)Server(phone, "workOrderTickets", "workOrderTicketPk", 7004)["jobStatus"]);
    }

    [Fact]
    public void AllLocationsCompletedSkipsTheIncompleteLocationsSheet()
    {
        // Locations 8008 and 8009 are marked Completed before sync, so the ticket shows "2
        // Complete".
        var (phone, _) = OnTicketInfo(d => Complete(d, 8008, 8009));
        using var __ = phone;
        phone.Run("type 100 into Start miles");
        var s = phone.Run("click Start Travel");
        Assert.Contains("2 Complete", s);
        Assert.DoesNotContain("Not Started", s);
        s = Sheet(phone.Run("click Complete Work Order"));
        Assert.Contains("Complete Ticket", s);
        Assert.DoesNotContain("Some locations are not complete", s);

        // Sets workingStatus on every location, across all tickets of technician 101's work
        // orders, whose key is in pks.
        static void Complete(JsonObject d, params int[] pks)
        {
            foreach (var l in d["workOrders"]!["101"]!.AsArray().SelectMany(w => w!["workOrderTickets"]!.AsArray())
                         .SelectMany(t => t!["workOrderTicketLocations"]!.AsArray()).Where(l => pks.Contains((int)l!["workOrderTicketLocationPk"]!)))
                l!["workingStatus"] = "Completed";
        }
    }

    [Fact]
    public void FactsCallTheSupervisorEditTheSiteNameAndRefreshOnReturn()
    {
        var (phone, _) = OnTicketInfo();
        using var __ = phone;
        phone.Run("type 100 into Start miles");
        phone.Run("click Start Travel");
        Assert.Contains("[Show less]", phone.Run("click Show more"));
        phone.Run("click 555-0103");
        // Clicking the number dials it, and the device records the dialled number.
        Assert.Equal(["555-0103"], phone.Device.Dialled);

        Assert.Contains("entry \"Back Nine Ponds\"", Sheet(phone.Run("click Edit Site Name")));
        // The new name is typed into the sheet's entry 1, and after Save the page shows it.
        phone.Run("type Pond Loop into 1");
        var s = phone.Run("click Save");
        Assert.Equal("", Sheet(s));
        Assert.Contains("entry \"Pond Loop\"", s);

        Assert.Contains("== TicketDetailsPage", phone.Run("click Details"));
        phone.Run("back");
        // The locations page marks its first location Incomplete. Back on ticket info, the counts
        // are refreshed to 1 Incomplete and 1 Not Started.
        Assert.Contains("Pond 12", phone.Run("click Locations"));
        phone.Run("tap 1");
        phone.Run("click Confirm");
        phone.Run("click Incomplete");
        s = phone.Run("back");
        Assert.Contains("== TicketInfoPage", s);
        Assert.Contains("1 Incomplete", s);
        Assert.Contains("1 Not Started", s);
    }
}
