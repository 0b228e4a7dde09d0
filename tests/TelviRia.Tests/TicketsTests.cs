/*
 * Covers the tickets of work order 5001 and what follows from them. Starting a ticket takes two
 * confirmations, with an extra endangered-species sheet first on ESP tickets. Other tests cover
 * reopening started tickets, the summary page, and the details form with its validation and
 * saving. OnTickets signs in, can seed server data first, and opens the first work order; Details
 * then starts a ticket and its travel. Assertions read the app's tickets through the storage
 * service, the server's events, and tickets.json on disk, which is written in the background and
 * so polled with Wait.Until.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TelviRia.ApiServer;
using TelviRia.Host;
using TelviRia.Models.Bradezo;
using TelviRia.Services.Storage;

namespace TelviRia.Tests;

public class TicketsTests
{
    // Signed in, on the tickets of work order 5001 (7001 ESP, 7002 landing rate, 7003).
    static Phone OnTickets(Action<JsonObject>? seed = null)
    {
        var phone = Phone.Start();
        if (seed != null) lock (phone.Api!.Data()) seed(phone.Api.Data());
        phone.Run("click Login");
        phone.Run("click Skip");
        phone.Run("tap 1");
        return phone;
    }

    /// <summary>
    /// Searches every stored work order's tickets for the one with key pk; Single fails the test if
    /// it is not there exactly once.
    /// </summary>
    static WorkOrderTicket Ticket(Phone phone, int pk) => phone.App.Services.GetRequiredService<IStorageService>()
        .WorkOrders.SelectMany(w => w.WorkOrderTickets).Single(t => t.WorkOrderTicketPk == pk);

    static List<JsonNode?> Events(Phone phone, string type)
    {
        lock (phone.Api!.Data()) return phone.Api.Data()["events"]!.AsArray().Where(e => (string?)e!["eventTypePK"] == type).ToList();
    }

    /// <summary>
    /// Reads the tickets file the app keeps under its data directory.
    /// </summary>
    static string SavedTickets(Phone phone) => File.ReadAllText(Path.Combine(phone.Options.DataDir, "files", "tickets.json"));

    // Open ticket N, start it and its travel (100 miles), and open its details.
    static string Details(Phone phone, int row)
    {
        phone.Run($"tap {row}");
        phone.Run("click Confirm");
        phone.Run("type 100 into Start miles");
        phone.Run("click Start Travel");
        return phone.Run("click Details");
    }

    [Fact]
    public void StartingAnEspTicketAsksFirstThenFiresStartjobTracksAndOpensTicketInfo()
    {
        // A trackjob interval of 1 makes a tracking event come soon after the job starts.
        using var phone = OnTickets(d => d["eventConfigs"]!.AsArray().First(c => (string?)c!["eventType"] == "trackjob")!["interval"] = 1);
        var s = phone.Run("show");
        Assert.Contains("1. Delta Parish | WO-5001-1 | North Marsh Unit (North Marsh) | Bti Granules | 12.5 Acres | 3 Not Started", s);
        Assert.Contains("2 Locations", s);

        s = phone.Run("tap 1");
        Assert.Contains("endangered species area", s);
        Assert.Contains("Nesting herons on site", s);
        Assert.DoesNotContain("Start work for", s);
        // The first Confirm accepts the ESP warning and brings up the start question, and the
        // second Confirm starts the job.
        s = phone.Run("click Confirm");
        Assert.DoesNotContain("endangered species area", s);
        Assert.Contains("Start work for Delta Parish?", s);
        s = phone.Run("click Confirm");

        Assert.Contains("== TicketInfoPage", s);
        Assert.Contains("WO-5001-1", s);
        // Exactly one startjob event must have been uploaded, and it must carry ticket 7001.
        Assert.Equal(7001, (int?)Assert.Single(Events(phone, "startjob"))!["workOrderTicketPK"]);
        Assert.NotNull(Ticket(phone, 7001).JobTimeStamp);
        Wait.Until(() => SavedTickets(phone).Contains("\"JobTimeStamp\":\"")); // written in the background
        Assert.Contains("\"JobTimeStamp\":\"", SavedTickets(phone));
        Wait.Until(() => Events(phone, "trackjob").Count > 0);
        Assert.NotEmpty(Events(phone, "trackjob"));
    }

    [Fact]
    public void PressingAStartedTicketReopensItWithoutStartingAgainAlsoAfterASyncWhichAlsoTakesLaterTravel()
    {
        using var phone = OnTickets();
        phone.Run("tap 3");
        phone.Run("click Confirm");
        // The stamp is taken before leaving and syncing, so the test can show that reopening after
        // a sync neither starts the ticket again nor changes the stamp.
        var stamp = Ticket(phone, 7003).JobTimeStamp;
        phone.Run("back");
        phone.Run("back");
        phone.Run("click Sync");
        phone.Run("tap 1");

        var s = phone.Run("tap 3");

        Assert.Contains("== TicketInfoPage", s);
        Assert.Contains("WO-5001-3", s);
        Assert.DoesNotContain("Start work for", s);
        Assert.Single(Events(phone, "startjob"));
        Assert.Equal(stamp, Ticket(phone, 7003).JobTimeStamp);

        // Travel started after the ticket went up goes up with the next sync.
        foreach (var command in new[] { "type 100 into Start miles", "click Start Travel", "back", "back", "click Sync" })
            phone.Run(command);
        // Index [0] is the first work order in the server's list for technician 101, and its only
        // commute must carry the 100 start miles.
        lock (phone.Api!.Data())
            Assert.Equal(100, (double?)phone.Api.Data()["workOrders"]!["101"]![0]!["workOrderCommutes"]!.AsArray().Single()!["startMiles"]);
    }

    [Fact]
    public void CancellingAtEitherSheetStartsNothingAndOnlyEspTicketsAskTheEspQuestion()
    {
        using var phone = OnTickets();
        phone.Run("tap 1");
        // Cancel at the ESP sheet shows neither that sheet nor the start question.
        var s = phone.Run("click Cancel");
        Assert.DoesNotContain("endangered species area", s);
        Assert.DoesNotContain("Start work for", s);

        phone.Run("tap 1");
        phone.Run("click Confirm");
        // Cancelling the second sheet returns to the list.
        s = phone.Run("click Cancel");
        Assert.Contains("== TicketsPage", s);
        Assert.DoesNotContain("Start work for", s);

        // Ticket 3 is not an ESP ticket, so it goes straight to the start question.
        s = phone.Run("tap 3");
        Assert.DoesNotContain("endangered species area", s);
        Assert.Contains("Start work for Delta Parish?", s);
        s = phone.Run("click Cancel");

        Assert.Contains("== TicketsPage", s);
        // Neither cancel path uploaded a startjob event or stamped a ticket.
        Assert.Empty(Events(phone, "startjob"));
        Assert.Null(Ticket(phone, 7001).JobTimeStamp);
        Assert.Null(Ticket(phone, 7003).JobTimeStamp);
    }

    [Fact]
    public void SummaryGroupsProductsByTicketAndCountsReportedProblems()
    {
        using var phone = OnTickets();
        // Problem keys are set directly on the stored locations, so the summary reads them without
        // a sync. Key 101 is set twice and 102 once, which yields one line with ×2 and one without
        // a count.
        var locations = phone.App.Services.GetRequiredService<IStorageService>().WorkOrders.First(w => w.WorkOrderPk == 5001).Locations.ToList();
        (locations[0].ProblemPk, locations[1].ProblemPk, locations[3].ProblemPk) = (101, 101, 102);

        var s = phone.Run("click Summary");

        Assert.Contains("== TicketsSummaryPage", s);
        Assert.Contains("Site flooded  ×2", s);
        Assert.Contains("Access blocked", s);
        Assert.Contains("# Delta Parish | WO-5001-1", s);
        Assert.Contains("Bti Granules | Item BTI-G20 | EPA 9000-11 | Allocated 125.0 lb/acre", s);
        Assert.Contains("# Delta Parish | WO-5001-3", s);
        Assert.Contains("Permethrin ULV | Item PRM-U4", s);
    }

    [Fact]
    public void TicketDetailsEditsAreSavedOnLeaving()
    {
        using var phone = OnTickets();
        var s = Details(phone, 3);
        Assert.Contains("== TicketDetailsPage", s);
        // The start odometer is prefilled with the 100 miles from travel, and this ticket has no
        // landing-rate field.
        Assert.Contains("entry \"100\"", s);
        Assert.DoesNotContain("Landing Rate", s);

        // Entries 3, 4 and 5 take the end time, end odometer and comments, as the saved JSON
        // checked below confirms.
        phone.Run("type 2099-01-01 08:00 into 3");
        phone.Run("type 130 into 4");
        phone.Run("type Levee gate locked into 5");
        s = phone.Run("back");

        Assert.Contains("== TicketInfoPage", s);
        Wait.Until(() => SavedTickets(phone).Contains("Levee gate locked")); // written in the background
        var saved = SavedTickets(phone);
        Assert.Contains("\"Comments\":\"Levee gate locked\"", saved);
        Assert.Contains("\"JobTimestampEnd\":\"2099-01-01T08:00:00", saved);
        // The two odometer values are saved side by side in the ticket's JSON.
        Assert.Contains("\"StartMiles\":100,\"EndMiles\":130", saved);
    }

    [Fact]
    public void CompleteWorkOrderNeedsEveryFieldEndAfterStartAndMoreMilesThenGoesBack()
    {
        using var phone = OnTickets();
        // Row 2 is the landing-rate ticket, so its form also requires a landing rate.
        Details(phone, 2);

        // The start fields are already filled from travel, so only the end fields and the landing
        // rate are reported as missing.
        var s = phone.Run("click Complete Work Order");
        Assert.Contains("End Date & Time is required", s);
        Assert.Contains("End Odometer is required", s);
        Assert.Contains("Landing Rate is required", s);
        Assert.DoesNotContain("Start Date & Time is required", s);
        Assert.DoesNotContain("Start Odometer is required", s);

        // A past end time comes before the start time, and 100 only equals the start odometer, so
        // both get ordering errors while a landing rate of 3 is accepted.
        phone.Run("type 2020-01-01 08:00 into 3");
        phone.Run("type 100 into 4");
        phone.Run("type 3 into 5");
        s = phone.Run("click Complete Work Order");
        Assert.Contains("End Date & Time must be after Start Date & Time", s);
        Assert.Contains("End Odometer must be greater than Start Odometer", s);
        Assert.DoesNotContain("Landing Rate is required", s);

        // A later end time and 101 miles, which is above 100, pass. Completion then returns to
        // ticket info with the landing rate stored.
        phone.Run("type 2099-01-01 08:00 into 3");
        phone.Run("type 101 into 4");
        s = phone.Run("click Complete Work Order");

        Assert.Contains("== TicketInfoPage", s);
        Assert.Equal(3, Ticket(phone, 7002).LandingRateCount);
    }
}
