/*
 * Covers the locations list, the landing-rate sheet, the locations map, location images and the
 * track page on a simulated phone. OnLocations seeds the fake API data and can change the
 * tracksite interval. It sets a GPS fix, signs in and starts travel on a ticket of work order
 * 5001. OnTrack goes further and starts location 8001. The helpers read view models on the UI
 * thread and stored work orders through IStorageService. They also find seeded location JSON and
 * list fake-API events for location 8001, locking the shared API data on each access.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Maps;
using TelviRia.ApiServer;
using TelviRia.Host;
using TelviRia.Models.Bradezo;
using TelviRia.Models.Domain;
using TelviRia.Services.Storage;
using TelviRia.ViewModels;
using TelviRia.Views.Controls;

namespace TelviRia.Tests;

public class LocationsTests
{
    /// <summary>
    /// A fixed temp-file path that the "photo" command hands to the simulated camera.
    /// </summary>
    static readonly string Photo = Path.Combine(Path.GetTempPath(), "telviria-locations-photo.png");

    /// <summary>
    /// The static constructor writes the file once, before any test in the class runs.
    /// </summary>
    static LocationsTests() => File.WriteAllBytes(Photo, [0x89, 0x50, 0x4E, 0x47]);

    // Signed in, ticket N of work order 5001 (1: 7001 ESP, 2: 7002 landing rate) started with its travel, on its locations.
    static Phone OnLocations(int row, Action<JsonObject>? seed = null, int? tracksiteInterval = null)
    {
        var phone = Phone.Start();
        // Seeding and the interval change share one lock so the fake API never sees them half
        // applied.
        lock (phone.Api!.Data())
        {
            seed?.Invoke(phone.Api.Data());
            if (tracksiteInterval is { } i)
                phone.Api.Data()["eventConfigs"]!.AsArray().First(c => (string?)c!["eventType"] == "tracksite")!["interval"] = i;
        }
        // The fix is set before login so the startsite event later carries latitude 29.9512.
        phone.Run("gps 29.9512 -90.0712");
        foreach (var command in new[] { "click Login", "click Skip", "tap 1", $"tap {row}", "click Confirm" })
            phone.Run(command);
        // Ticket row 1 needs one more Confirm than row 2 before the start-miles entry appears.
        if (row == 1) phone.Run("click Confirm");
        phone.Run("type 100 into Start miles");
        phone.Run("click Start Travel");
        return phone;
    }

    // Starts location 8001 of ticket 7001 and opens its track page.
    static Phone OnTrack(int tracksiteInterval, Action<JsonObject>? seed = null)
    {
        var phone = OnLocations(1, seed, tracksiteInterval);
        phone.Run("click Locations");
        phone.Run("tap 1");
        phone.Run("click Confirm");
        return phone;
    }

    static T Ui<T>(Phone phone, Func<T> read) => phone.Ui.Invoke(read);
    static T Vm<T>(Phone phone) => Ui(phone, () => (T)Shell.Current.CurrentPage.BindingContext);
    static IStorageService Storage(Phone phone) => phone.App.Services.GetRequiredService<IStorageService>();
    static WorkOrderTicketLocation Location(Phone phone, int pk) => Storage(phone).WorkOrders
        .SelectMany(w => w.WorkOrderTickets).SelectMany(t => t.WorkOrderTicketLocations).Single(l => l.WorkOrderTicketLocationPk == pk);

    /// <summary>
    /// Searches every work order under key "101" for one location and returns its live JSON object,
    /// so edits through it change the seed or can be read back from the fake API; Single throws on
    /// none or duplicates.
    /// </summary>
    static JsonObject SeedLocation(JsonObject data, int pk) => data["workOrders"]!["101"]!.AsArray()
        .SelectMany(w => w!["workOrderTickets"]!.AsArray()).SelectMany(t => t!["workOrderTicketLocations"]!.AsArray())
        .Single(l => (int?)l!["workOrderTicketLocationPk"] == pk)!.AsObject();

    static List<JsonNode?> Events(Phone phone, string type)
    {
        // ToList copies the matching nodes while the lock is held, so callers can enumerate them
        // after it is released.
        lock (phone.Api!.Data()) return phone.Api.Data()["events"]!.AsArray()
            .Where(e => (string?)e!["eventTypePK"] == type && (int?)e["workOrderTicketLocationPK"] == 8001).ToList();
    }

    [Fact]
    public void StartingALocationAsksFirstThenFiresStartsiteTracksStampsAndOpensIt()
    {
        using var phone = OnLocations(1, tracksiteInterval: 1);
        var s = phone.Run("click Locations");
        Assert.Contains("== LocationsPage \"Delta Parish\"", s);
        Assert.Contains("1. Heron Pond | Pond | 5.25 | Acres", s);
        Assert.DoesNotContain("[Confirm]", phone.Run("longpress 1"));

        Assert.Contains("Start work for Heron Pond?", phone.Run("tap 1"));
        Assert.DoesNotContain("Start work for", phone.Run("click Cancel"));
        // Cancelling the start question fires no startsite event.
        Assert.Empty(Events(phone, "startsite"));

        phone.Run("tap 1");
        Assert.Contains("== LocationTULVPage", phone.Run("click Confirm"));
        Assert.NotNull(Location(phone, 8001).StartDateTime);
        Assert.Equal(29.9512, (double?)Assert.Single(Events(phone, "startsite"))!["latitude"]);
        Wait.Until(() => Events(phone, "tracksite").Count > 0);
        Assert.NotEmpty(Events(phone, "tracksite"));

        phone.Run("back");
        Assert.Contains("1. Heron Pond | InProgress | Pond", phone.Run("click Continue"));
        Assert.Contains("== LocationTULVPage", phone.Run("tap 1"));
        // A location already in progress opens straight away, without the question and without a
        // second startsite.
        Assert.Single(Events(phone, "startsite"));
    }

    [Fact]
    public void LandingRateSheetTakesOnlyAWholeNumberAndSavesItOnTheTicket()
    {
        using var phone = OnLocations(2);
        phone.Run("click Locations");
        // Confirm stays disabled for an empty entry, for 2.5 and for -3, and is enabled only once
        // a whole non-negative number such as 12 is typed.
        Assert.Contains("[Confirm] (disabled)", phone.Run("longpress 1"));
        Assert.Contains("[Confirm] (disabled)", phone.Run("type 2.5 into 1"));
        Assert.Contains("[Confirm] (disabled)", phone.Run("type -3 into 1"));
        Assert.DoesNotContain("(disabled)", phone.Run("type 12 into 1"));
        Assert.DoesNotContain("[Confirm]", phone.Run("click Confirm"));

        var ticket = Storage(phone).WorkOrders.SelectMany(w => w.WorkOrderTickets).Single(t => t.WorkOrderTicketPk == 7002);
        Assert.Equal(12, ticket.LandingRateCount);
        // The count is saved on ticket 7002 and waits for upload.
        Assert.False(ticket.IsUploaded);
        Assert.Contains("entry \"12\"", phone.Run("longpress 2"));
    }

    [Fact]
    public void MapPinsAreColouredByStatusFocusedOnThePinsAndSwitchStreetSatellite()
    {
        using var phone = OnLocations(1, d =>
        {
            // The seed makes 8002 Incomplete and 8003 Completed with site type 20. It then clones
            // 8003 into a new not-started location 8013, Spoil Bank, which keeps site type 20.
            SeedLocation(d, 8002)["workingStatus"] = "Incomplete";
            var completed = SeedLocation(d, 8003);
            (completed["workingStatus"], completed["siteTypePk"]) = ("Completed", 20);
            var site20 = completed.DeepClone().AsObject();
            (site20["workOrderTicketLocationPk"], site20["workingStatus"], site20["siteName"]) = (8013, "NotStarted", "Spoil Bank");
            (site20["latitude"], site20["longitude"]) = (29.9601, -90.0802);
            d["workOrders"]!["101"]![0]!["workOrderTickets"]![0]!["workOrderTicketLocations"]!.AsArray().Add(site20);
        });
        phone.Run("click Locations");
        Assert.Contains("== LocationsMapPage \"Map\"", phone.Run("click Map"));

        var map = Ui(phone, () => (CustomMap)((ContentPage)Shell.Current.CurrentPage).Content);
        // Pins follow seed order: Heron Pond is Blue, Incomplete Reed Ditch is Orange and
        // Completed Cypress Swale is Green. Spoil Bank is Purple, set apart by its cloned site
        // type.
        Assert.Equal([CustomPinType.Blue, CustomPinType.Orange, CustomPinType.Green, CustomPinType.Purple], map.Pins!.Select(p => p.PinType));
        Assert.Equal(["Heron Pond", "Reed Ditch", "Cypress Swale", "Spoil Bank"], map.Pins!.Select(p => p.Label));
        var (southWest, northEast) = map.FocusedRegion!.Value;
        // The region spans all pins: Spoil Bank's 29.9601 and -90.0802 set the north and west
        // edges, and other pins set 29.9489 south and -90.066 east.
        Assert.Equal((29.9489, -90.0802, 29.9601, -90.066), (southWest.Latitude, southWest.Longitude, northEast.Latitude, northEast.Longitude));

        Assert.Equal(MapType.Street, map.MapType);
        // The glyph button toggles the map type, and a second press returns it to Street.
        phone.Run("click <E53B>");
        Assert.Equal(MapType.Satellite, Ui(phone, () => map.MapType));
        phone.Run("click <E53B>");
        Assert.Equal(MapType.Street, Ui(phone, () => map.MapType));
    }

    [Fact]
    public void ImagesAreTakenCommentedStoredAtOnceAndUploadedWithTheLocationAlsoWhenAddedAfterItsUpload()
    {
        // A 600 interval is used here rather than the track test's 1.
        using var phone = OnTrack(600);
        Assert.Contains("== LocationImagesPage \"Images\"", phone.Run("click Images"));
        phone.Run($"photo {Photo}");
        // Taking a photo first requests camera permission; the queued file then becomes image 1.
        var s = phone.Run("click <E412>");
        Assert.Contains("permission camera: granted", s);
        Assert.Contains("1. [X]", s);
        Assert.Contains("Image comments", phone.Run("tap 1"));
        phone.Run("type Standing water by the gate into Comments");
        Assert.Contains("1. Standing water by the gate | [X]", phone.Run("click OK"));
        var tickets = Path.Combine(phone.Options.DataDir, "files", "tickets.json");
        Wait.Until(() => File.ReadAllText(tickets).Contains("Standing water by the gate")); // written in the background
        Assert.Contains("Standing water by the gate", File.ReadAllText(tickets));

        // The location is completed, the app backs out to the screen with Sync, and the sync
        // uploads location 8001 with its image.
        foreach (var command in new[] { "back", "click Complete", "back", "back", "back", "click Sync" })
            phone.Run(command);
        lock (phone.Api!.Data())
        {
            // The fake API received exactly one image, with its comment and non-empty image data.
            var image = Assert.Single(SeedLocation(phone.Api.Data(), 8001)["workOrderTicketLocationImages"]!.AsArray());
            Assert.Equal("Standing water by the gate", (string?)image!["comments"]);
            Assert.False(string.IsNullOrEmpty((string?)image["image"]));
        }

        // The location is reopened after its upload and given a second photo, and the next sync
        // still sends it, giving two images on the server.
        foreach (var command in new[] { "tap 1", "tap 1", "click Locations", "tap 1", "click Images", $"photo {Photo}", "click <E412>",
                     "back", "back", "back", "back", "back", "click Sync" })
            phone.Run(command);
        lock (phone.Api!.Data())
            Assert.Equal(2, SeedLocation(phone.Api.Data(), 8001)["workOrderTicketLocationImages"]!.AsArray().Count);
    }

    [Fact]
    public void ImagesNeedPermissionStopAtThreeAndAreDeletedOnlyAfterConfirmation()
    {
        using var phone = OnTrack(600);
        phone.Run("click Images");
        // Four photos are queued, one more than the page accepts.
        for (var i = 0; i < 4; i++) phone.Run($"photo {Photo}");
        // With permission denied, pressing the camera glyph adds no image.
        phone.Run("deny-permission");
        var s = phone.Run("click <E412>");
        Assert.Contains("permission camera: denied", s);
        Assert.DoesNotContain("[X]", s);

        phone.Run("grant-permission");
        phone.Run("click <E412>");
        s = phone.Run("click <E43E>");
        Assert.Contains("3. [X]", s);
        // At three images both add buttons are disabled, and one queued photo is left unused.
        Assert.Contains("toolbar: [Help] [<E43E>] (disabled) [<E412>] (disabled)", s);
        Assert.Single(phone.Device.Photos);
        // Pressing the disabled button again adds no fourth image.
        Assert.DoesNotContain("4. [X]", phone.Run("click <E43E>"));

        // X only asks first; Cancel keeps all three images, and Delete removes one and re-enables
        // both buttons.
        Assert.Contains("Do you want to delete this image?", phone.Run("click X"));
        Assert.Contains("3. [X]", phone.Run("click Cancel"));
        phone.Run("click X");
        s = phone.Run("click Delete");
        Assert.DoesNotContain("3. [X]", s);
        Assert.Contains("toolbar: [Help] [<E43E>] [<E412>]", s);
        // Storage holds the two remaining images.
        Assert.Equal(2, Location(phone, 8001).WorkOrderTicketLocationImages.Count);

        // A location key that matches no stored location shows no images.
        var images = Vm<LocationImagesPageViewModel>(phone);
        // Setting LocationPK runs on the UI thread like every other view-model access.
        Ui(phone, () => images.LocationPK = "999");
        Assert.Empty(images.LocationImages);
    }

    [Fact]
    public void TrackPageDrawsStoredAndNewTrackingEventsFollowsTheGpsShowsTheOverlayAndKeepsTheScreenOn()
    {
        // A one-unit interval lets tracksite events pile up before the page opens, so stored pins
        // exist at once.
        using var phone = OnTrack(1);
        Wait.Until(() => Events(phone, "tracksite").Count > 0);
        var s = phone.Run("click Track");
        Assert.Contains("== TrackPage \"Heron Pond\"", s);
        Assert.Contains("keep screen on: True", s);
        var vm = Vm<TrackPageViewModel>(phone);
        var stored = Ui(phone, () => vm.Pins.Count);
        Assert.True(stored > 0);
        // The overlay's bounds come from the seeded location.
        Assert.Equal((29.9495, -90.0735, 29.953, -90.069), Ui(phone, () =>
            (vm.Overlay.Bounds.SouthWest.Latitude, vm.Overlay.Bounds.SouthWest.Longitude, vm.Overlay.Bounds.NorthEast.Latitude, vm.Overlay.Bounds.NorthEast.Longitude)));

        // A new fix moves the live pin and recentres the camera right away. The next tracking
        // event then appends a pin at the same latitude.
        phone.Run("gps 29.952 -90.07");
        Assert.Equal((29.952, -90.07), Ui(phone, () => (vm.LivePin.Location.Latitude, vm.LivePin.Location.Longitude)));
        Assert.Equal(29.952, Ui(phone, () => vm.CameraPosition.Center!.Latitude));
        Wait.Until(() => Ui(phone, () => vm.Pins.Count > stored && vm.Pins[^1].Location.Latitude == 29.952));
        Assert.True(Ui(phone, () => vm.Pins.Count) > stored);
        Assert.Equal(29.952, Ui(phone, () => vm.Pins[^1].Location.Latitude));
        // The track polyline has exactly one point per pin.
        Assert.Equal(Ui(phone, () => vm.Pins.Count), Ui(phone, () => vm.Polylines[0].Geopath.Count));
        // Leaving the page turns keep-screen-on off again.
        Assert.Contains("keep screen on: False", phone.Run("back"));
    }

    [Fact]
    public void AutoRotateFollowsTheSmoothedBearingSwitchesAreSavedAndAMissingOverlayIsReported()
    {
        // Pointing the seed at a file name the fake API cannot serve makes the overlay download
        // fail and raise an alert.
        using var phone = OnTrack(600, d => SeedLocation(d, 8001)["fileName"] = "missing.png");
        Assert.Contains("The map overlay could not be downloaded.", phone.Run("click Track"));
        phone.Run("click OK");
        phone.Run("click Ajustes");
        phone.Run("click Rotar automáticamente");
        var vm = Vm<TrackPageViewModel>(phone);
        // Each Bearing call sends a fix at the same position with two extra numbers and reads back
        // the camera bearing.
        double? Bearing(string fix) { phone.Run("gps 29.952 -90.07 " + fix); return Ui(phone, () => vm.CameraPosition.Bearing); }
        // The expected values trace a 70% step toward each new bearing. From 350 to 10 the gap is
        // +20 across north, so 350 + 14 = 364, which wraps to 4. "5 0" keeps 4, while "5 2" moves
        // it 0.7 of a degree to 4.7.
        Assert.Equal(350, Bearing("350 0"));
        Assert.Equal(4, Bearing("10 0")!.Value, 6);
        Assert.Equal(4, Bearing("5 0")!.Value, 6);
        Assert.Equal(4.7, Bearing("5 2")!.Value, 6);
        phone.Run("click Rotar automáticamente");
        // With auto-rotate off, the bearing is cleared; the overlay stays null after the failed
        // download.
        Assert.Null(Ui(phone, () => vm.CameraPosition.Bearing));
        Assert.Null(vm.Overlay);

        // Turning off the track display and picking the Satélite map type clears the pins.
        phone.Run("click Mostrar recorrido");
        phone.Run("type Satélite into 1");
        Assert.Null(Ui(phone, () => vm.Pins));
        phone.Run("back");
        phone.Run("click Track");
        phone.Run("click OK");
        // Reopening the track page shows both settings as saved: the track display off, Satélite
        // picked and the map type Satellite.
        var s = phone.Run("click Ajustes");
        Assert.Contains("Mostrar recorrido\n(off)", s.Replace("\r", ""));
        Assert.Contains("picker : Satélite", s);
        Assert.Equal(MapType.Satellite, Vm<TrackPageViewModel>(phone).MapType);
    }
}
