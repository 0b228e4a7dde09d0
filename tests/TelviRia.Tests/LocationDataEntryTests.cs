/*
 * Drives the location data-entry page on a simulated phone and checks what it stores and sends.
 * OnPond12 seeds the fake API data, signs in and walks the ticket and travel screens until
 * location 8008 is open. Each test then sends text commands and checks the rendered screen text.
 * It also checks the page view model, read on the UI thread, and the work orders held by the app's
 * IStorageService. Finally it checks the events the fake API received and the tickets.json file.
 * The API data is locked on every access, and Wait.Until polls for results the app produces
 * asynchronously.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TelviRia.ApiServer;
using TelviRia.Host;
using TelviRia.Models.Bradezo;
using TelviRia.Pages;
using TelviRia.Services.Storage;
using TelviRia.ViewModels;
using TelviRia.XamlConverters;

namespace TelviRia.Tests;

public class LocationDataEntryTests
{
    // Signed in, ticket 7004 (work type 1) started with its travel, location 8008 "Pond 12" (17.5 lb/acre allocated) opened.
    static Phone OnPond12(Action<JsonObject>? seed = null)
    {
        var phone = Phone.Start();
        // The seed runs before "click Login", so the app downloads the already modified data; the
        // lock keeps the fake API from reading it mid-edit.
        lock (phone.Api!.Data()) seed?.Invoke(phone.Api!.Data());
        phone.Run("click Login");
        // The host may call the app idle while the work orders still download behind the onboarding popup.
        Wait.Until(() => phone.Run("click Skip").Contains("2. Riverside Golf Club"));
        // Each command runs in order against whatever screen the previous one left open, so
        // reordering them leaves the phone on a different page.
        foreach (var command in new[] { "click Riverside Golf Club", "tap 1", "click Confirm",
                     "type 100 into Start miles", "click Start Travel", "click Locations", "tap 1", "click Confirm" })
            phone.Run(command);
        return phone;
    }

    /// <summary>
    /// Page and view model state belong to the UI thread, so every read is marshalled through
    /// phone.Ui.Invoke.
    /// </summary>
    static T Ui<T>(Phone phone, Func<T> read) => phone.Ui.Invoke(read);
    /// <summary>
    /// The cast throws if Shell is showing any page other than LocationTULVPage, which makes a
    /// wrong navigation fail loudly.
    /// </summary>
    static LocationTULVPage Page(Phone phone) => Ui(phone, () => (LocationTULVPage)Shell.Current.CurrentPage);
    static LocationTULVPageViewModel Vm(Phone phone) => (LocationTULVPageViewModel)Page(phone).BindingContext;
    static IStorageService Storage(Phone phone) => phone.App.Services.GetRequiredService<IStorageService>();
    /// <summary>
    /// Searches every ticket of every stored work order; Single throws if location 8008 is missing
    /// or appears twice.
    /// </summary>
    static WorkOrderTicketLocation Pond12(Phone phone) => Storage(phone).WorkOrders
        .SelectMany(w => w.WorkOrderTickets).SelectMany(t => t.WorkOrderTicketLocations).Single(l => l.WorkOrderTicketLocationPk == 8008);

    /// <summary>
    /// Counts events of one type that the fake API received for location 8008, under the same lock
    /// the seeding uses.
    /// </summary>
    static int Events(Phone phone, string type)
    {
        lock (phone.Api!.Data()) return phone.Api!.Data()["events"]!.AsArray()
            .Count(e => (string?)e!["eventTypePK"] == type && (int?)e["workOrderTicketLocationPK"] == 8008);
    }

    [Fact]
    public void TechnicianRecordsTheLocationAndCompletingFiresEndsiteTracksTheTicketAgainAndSaves()
    {
        using var phone = OnPond12(d =>
        {
            // A one-unit interval for both tracking event types makes tracksite and trackjob
            // events arrive soon enough for Wait.Until.
            foreach (var config in d["eventConfigs"]!.AsArray().Where(c => (string?)c!["eventType"] is "tracksite" or "trackjob"))
                config!["interval"] = 1;
        });
        var s = phone.Run("show");
        Assert.Contains("== LocationTULVPage", s);
        Assert.Contains($"Start Date/Time\ndate: {DateTime.Now:yyyy-MM-dd}", s);
        Assert.Contains("Tap to set", s);
        // Problems of work type 1 only, "None" first and checked for a location without a problem.
        Assert.Contains("Problem\nNone\n<E5CA>\nSite flooded\nAccess blocked\nNo larvae found\nProduct Usage", s);
        Assert.DoesNotContain("Basin dry", s);

        s = phone.Run("click Tap to set");
        Assert.DoesNotContain("Tap to set", s);
        Assert.Contains($"End Date/Time\n{DateTime.Now:d}", s);
        Assert.True(Ui(phone, () => Page(phone).FindByName<Telerik.Maui.Controls.RadDateTimePicker>("EndDateTimePicker").IsOpen));

        phone.Run("type 71 into Temperature");
        phone.Run("type 12.5 into Wind Speed");
        phone.Run("click Moderate Rain");
        phone.Run("click NE");
        // The marker glyph moves from under "None" to under the pressed problem chip.
        Assert.Contains("Site flooded\n<E5CA>", phone.Run("click Site flooded"));
        s = phone.Run("tap 1");
        Assert.Contains("sheet:\n  Methoprene Pellets\n  entry \"\"", s);
        phone.Run("type 16 into EditUsageEntry");
        // Saving the sheet closes it and the product row shows the typed usage against the 17.5
        // allocation.
        Assert.Contains("1. Methoprene Pellets | Item MET-P5 | EPA 9000-12 | Allocated 17.5 lb/acre | Used 16 lb/acre", phone.Run("click Save"));

        Assert.Contains("== LocationImagesPage", phone.Run("click Images"));
        phone.Run("back");
        Assert.Contains("== TrackPage \"Pond 12\"", phone.Run("click Track"));
        Assert.Contains("entry \"71\"", phone.Run("back"));
        Wait.Until(() => Events(phone, "tracksite") > 0);
        Assert.True(Events(phone, "tracksite") > 0);

        Assert.Contains("1. Pond 12 | Completed | Pond", phone.Run("click Complete"));
        Assert.Equal(1, Events(phone, "endsite"));
        var location = Pond12(phone);
        // The expected keys follow the chips pressed above: 3 for Moderate Rain, 2 for NE and 101
        // for Site flooded.
        Assert.Equal<(string?, decimal?, decimal?, int?, int?, int?)>(("Completed", 71m, 12.5m, 3, 2, 101),
            (location.WorkingStatus, location.Temperature, location.WindSpeed, location.PercipitationPk, location.WindDirectionPk, location.ProblemPk));
        Assert.NotNull(location.EndDateTime);
        Assert.Equal(16m, location.WorkOrderTicketLocationProducts.Single().UsedQuantity);
        // Completing only saves on the phone; the location stays marked not uploaded until a sync.
        Assert.False(location.IsUploaded);

        // Counts ticket-level trackjob events for ticket 7004, as opposed to Events, which counts
        // by location.
        int TicketTracking() { lock (phone.Api!.Data()) return phone.Api.Data()["events"]!.AsArray()
            .Count(e => (string?)e!["eventTypePK"] == "trackjob" && (int?)e["workOrderTicketPK"] == 7004); }
        // The counts are captured after completion. Trackjob must then grow while tracksite stays
        // flat, showing that tracking moved from the location back to the ticket.
        var (tracked, ticketTracked) = (Events(phone, "tracksite"), TicketTracking());
        Wait.Until(() => TicketTracking() > ticketTracked);
        Assert.True(TicketTracking() > ticketTracked);
        Assert.Equal(tracked, Events(phone, "tracksite"));
    }

    [Fact]
    public void EachChipRowKeepsOnlyThePressedChipSelectedAndIncompleteStoresThem()
    {
        using var phone = OnPond12();
        // Two chips are pressed in each row, so only the later one of each pair should stay
        // selected.
        foreach (var chip in new[] { "Light Rain", "Heavy Rain", "N", "W", "Site flooded", "Access blocked" })
            phone.Run("click " + chip);

        var vm = Vm(phone);
        Assert.Equal("Heavy Rain", vm.PrecipitationChips.Single(c => c.IsSelected).Label);
        Assert.Equal("W", vm.WindDirectionChips.Single(c => c.IsSelected).Label);
        Assert.Equal("Access blocked", vm.ProblemOptions.Single(o => o.IsSelected).Label);
        // The page draws the chips from its templates: the selected precipitation chip filled, wind chips faded but the selected.
        var (fills, opacities) = Ui(phone, () =>
        {
            var page = Page(phone);
            return (page.FindByName<FlexLayout>("PrecipitationChipsLayout").Children.Cast<Border>().Select(b => b.BackgroundColor == Colors.DodgerBlue).ToArray(),
                page.FindByName<FlexLayout>("WindDirectionChipsLayout").Children.Cast<Border>().Select(b => b.Opacity).ToArray());
        });
        // Only the fourth precipitation chip, Heavy Rain, is filled.
        Assert.Equal([false, false, false, true], fills);
        // Of the eight wind chips, only the seventh, W, is drawn at full opacity.
        Assert.Equal([0.6, 0.6, 0.6, 0.6, 0.6, 0.6, 1.0, 0.6], opacities);

        // Offline the endsite is kept on the phone for the next sync; the location is still ended and saved.
        phone.Run("offline");
        Assert.Contains("1. Pond 12 | Incomplete | Pond", phone.Run("click Incomplete"));
        Assert.Equal(0, Events(phone, "endsite"));
        Assert.False(Storage(phone).Events.Single(e => e.EventTypePK == "endsite" && e.WorkOrderTicketLocationPK == 8008).IsUploaded);
        var location = Pond12(phone);
        // The stored keys match the surviving chips: 4 for Heavy Rain, 7 for W and 102 for Access
        // blocked.
        Assert.Equal<(string?, int?, int?, int?)>(("Incomplete", 4, 7, 102),
            (location.WorkingStatus, location.PercipitationPk, location.WindDirectionPk, location.ProblemPk));

        // Reopened, the stored choice is shown; a finished location is left without a question.
        Assert.Contains("Access blocked\n<E5CA>", phone.Run("tap 1"));
        Assert.Contains("== LocationsPage", phone.Run("back"));
    }

    [Fact]
    public void UsageBeyondTheAllocationTurnsAmberAndOutsideTheTenPercentBandGetsALabelCue()
    {
        // Two more products on Pond 12: one with nothing allocated, one whose item number never gets a label cue.
        using var phone = OnPond12(d =>
        {
            // The path runs to the "101" work-order list, then its second work order, first ticket
            // and first location, where Pond 12's products sit in the seed.
            var products = d["workOrders"]!["101"]![1]!["workOrderTickets"]![0]!["workOrderTicketLocations"]![0]!["workOrderTicketLocationProducts"]!.AsArray();
            foreach (var (pk, item, allocated) in new[] { (9014, "MET-P5", 0m), (9015, "900001", 1m) })
            {
                // Each new product is a deep copy of the first, so it keeps every other field and
                // changes only its key, item number and allocation.
                var product = products[0]!.DeepClone();
                (product["workOrderTicketLocationProductPk"], product["itemNumber"], product["allocatedAmount"]) = (pk, item, allocated);
                products.Add(product);
            }
        });
        (bool over, Color used, LabelStyleKey? label) Cues(string quantity, int row = 1)
        {
            // Cues opens product row N, types a quantity and saves. It then returns the
            // over-allocation flag, the usage colour and the label style that the row's view model
            // reports.
            phone.Run($"tap {row}");
            phone.Run($"type {quantity} into EditUsageEntry");
            Assert.Contains($"Used {quantity} lb/acre", phone.Run("click Save"));
            var product = Vm(phone).Products[row - 1];
            return (product.IsOverAllocated, product.UsedQuantityColor, product.QuantityStyleResourceKey);
        }
        Color amber = Color.FromArgb("#FFC107"), green = Color.FromArgb("#4CAF50");

        // With 17.5 allocated, the cues run as follows. 19 is over, so amber, but within 17.5 ×
        // 1.1 = 19.25, so no label. 19.3 passes 19.25, so Error. 17.5 is not over, so green. 15.7
        // is under 17.5 × 0.9 = 15.75, so Warning.
        Assert.Equal((true, amber, (LabelStyleKey?)null), Cues("19"));
        Assert.Equal((true, amber, LabelStyleKey.Error), Cues("19.3"));
        Assert.Equal((false, green, (LabelStyleKey?)null), Cues("17.5"));
        Assert.Equal((false, green, LabelStyleKey.Warning), Cues("15.7"));
        // Row 2 has nothing allocated: used 2 is not counted as over (green) yet still gets Error.
        // Row 3 (item 900001, 1 allocated) is over at 5 but gets no label.
        Assert.Equal((false, green, LabelStyleKey.Error), Cues("2", 2));
        Assert.Equal((true, amber, (LabelStyleKey?)null), Cues("5", 3));

        phone.Run("tap 1");
        phone.Run("type 99 into EditUsageEntry");
        // Cancel discards the typed 99, leaving the last saved 15.7 on screen and in storage.
        Assert.Contains("Used 15.7 lb/acre", phone.Run("click Cancel"));
        Assert.Equal(15.7m, Pond12(phone).WorkOrderTicketLocationProducts[0].UsedQuantity);
    }

    [Fact]
    public void LeavingAnUnfinishedLocationAsksStayKeepsThePageAndLeaveStoresTheEntries()
    {
        using var phone = OnPond12();
        phone.Run("type 71 into Temperature");
        phone.Run("click NE");

        var s = phone.Run("back");
        Assert.Contains("Leave location?", s);
        Assert.Contains("This location is not completed or marked incomplete yet.", s);
        // Cancel on the leave prompt keeps the page and the typed temperature without storing
        // anything new.
        s = phone.Run("click Cancel");
        Assert.Contains("== LocationTULVPage", s);
        Assert.Contains("entry \"71\"", s);
        Assert.DoesNotContain("Leave location?", s);

        phone.Run("back");
        // Continue leaves the page and stores the entries with the location still InProgress, with
        // no end time and no endsite event.
        Assert.Contains("1. Pond 12 | InProgress | Pond", phone.Run("click Continue"));
        var location = Pond12(phone);
        Assert.Equal<(decimal?, int?, string?)>((71m, 2, "InProgress"), (location.Temperature, location.WindDirectionPk, location.WorkingStatus));
        Assert.Null(location.EndDateTime);
        // The ticket data is persisted to files/tickets.json under the phone's data directory.
        var tickets = Path.Combine(phone.Options.DataDir, "files", "tickets.json");
        Wait.Until(() => File.ReadAllText(tickets).Contains("\"Temperature\":71,")); // written in the background
        Assert.Contains("\"Temperature\":71,", File.ReadAllText(tickets));
        Assert.Equal(0, Events(phone, "endsite"));
        // Reopening the location shows the stored temperature.
        Assert.Contains("entry \"71\"", phone.Run("tap 1"));
    }
}
