/*
 * Tests the work orders page after sign-in: syncing, offline behavior and uploading pending
 * events, and leaving with or without unsent data. It also covers the help page, the connection
 * banner, the version check and onboarding. SignedIn starts a phone with optional settings and
 * passes the screen after login. StartTicketOffline switches the phone offline and starts a ticket
 * so its events stay local. ServerEvents takes a snapshot of the server's events as JSON strings
 * under a lock.
 */
using Microsoft.Extensions.DependencyInjection;
using TelviRia.ApiServer;
using TelviRia.Host;
using TelviRia.Services.Storage;

namespace TelviRia.Tests;

public class WorkOrdersTests
{
    static Phone SignedIn(Action<PhoneOptions>? configure = null)
    {
        var phone = Phone.Start(configure);
        phone.Run("click Login");
        phone.Run("click Skip");
        return phone;
    }

    static IStorageService Storage(Phone phone) => phone.App.Services.GetRequiredService<IStorageService>();

    static string[] ServerEvents(Phone phone)
    {
        var data = phone.Api!.Data();
        // Serializing inside the lock gives a copy that later server writes cannot change.
        lock (data) return data["events"]!.AsArray().Select(e => e!.ToJsonString()).ToArray();
    }

    // Starting a ticket while offline leaves its events unsent; back on the work orders page.
    static void StartTicketOffline(Phone phone)
    {
        phone.Run("offline");
        // These taps pick the second work order and then its first ticket, which Confirm starts
        // while offline.
        phone.Run("tap 2");
        phone.Run("tap 1");
        phone.Run("click Confirm");
        phone.Run("back");
        // Checking that the page was reached keeps later commands from running on the wrong page.
        Assert.Contains("== WorkOrdersPage", phone.Run("back"));
    }

    [Fact]
    public void SyncListsTodaysTwoWorkOrdersAndStoresTheLookups()
    {
        using var phone = SignedIn();
        var s = phone.Run("click Sync");

        Assert.Contains("1. Delta Parish | 7 | 0/7", s);
        Assert.Contains("2. Riverside Golf Club | 5 | 0/5", s);
        Assert.Contains("Last synced: ", s);
        Assert.DoesNotContain("(busy)", s);
        var storage = Storage(phone);
        Assert.Equal(2, storage.WorkOrders.Count);
        // The sync also stores the three exit-reason options.
        Assert.Equal(3, storage.ExitReasonOptions.Count);
    }

    [Fact]
    public void OfflineSyncFailsKeepingTheListThenUploadsTheUnsentOnceOnline()
    {
        using var phone = SignedIn();
        StartTicketOffline(phone);
        var before = ServerEvents(phone).Length;

        // Sync fails while offline, but the list already shown is kept and the busy mark is
        // cleared.
        var s = phone.Run("click Sync");
        Assert.Contains("Sync failed.", s);
        s = phone.Run("click OK");
        Assert.Contains("2. Riverside Golf Club", s);
        Assert.DoesNotContain("(busy)", s);

        phone.Run("online");
        // Once online, the sync uploads the events saved offline and marks every local event as
        // uploaded.
        Assert.DoesNotContain("== modal", phone.Run("click Sync"));
        Assert.True(ServerEvents(phone).Length > before);
        Assert.All(Storage(phone).Events, e => Assert.True(e.IsUploaded));
    }

    [Fact]
    public void LeavingWithoutUnsentDataConfirmsAsksTheReasonAndLogsOut()
    {
        using var phone = SignedIn();
        // Back on this page offers Exit, and Cancel at the reason sheet stays on the page.
        Assert.Contains("[Exit]", phone.Run("back"));
        Assert.Contains("Choose the reason for leaving.", phone.Run("click Exit"));
        Assert.Contains("== WorkOrdersPage", phone.Run("click Cancel"));

        phone.Run("back");
        phone.Run("click Exit");
        Assert.Contains("== LoginPage", phone.Run("click Continue"));
        // The last event the server holds is the logout sent when leaving.
        Assert.Contains("\"logout\"", ServerEvents(phone).Last());
    }

    [Fact]
    public void LeavingWithUnsentDataOffersToEmailItOrExitWithoutSync()
    {
        using var phone = SignedIn();
        StartTicketOffline(phone);

        var s = phone.Run("back");
        Assert.Contains("[Exit without syncing]", s);
        // E-mailing the data keeps the technician on the page and closes the leave sheet.
        s = phone.Run("click E-mail data and stay");
        Assert.Contains("> e-mail to", s);
        Assert.DoesNotContain("[Exit without syncing]", s);

        phone.Run("back");
        phone.Run("click Exit without syncing");
        Assert.Contains("== LoginPage", phone.Run("click Continue"));
        // Exiting without sync clears the technician and drops the unsent events.
        Assert.Null(Storage(phone).Technician);
        Assert.Empty(Storage(phone).Events);
    }

    [Fact]
    public void HelpListsEachSupervisorOnceAndCallsTheChosenOne()
    {
        using var phone = Phone.Start();
        // Help is not offered before sign-in.
        Assert.DoesNotContain("[Help]", phone.Run("show"));
        phone.Run("click Login");
        phone.Run("click Skip");
        phone.Run("tap 2");
        var s = phone.Run("click Help");
        Assert.Contains("== HelpPage", s);
        Assert.DoesNotContain("toolbar:", s);
        Assert.Contains("1. Dana Cole | [555-0101]", s);
        Assert.Contains("3. Priya Shah | [555-0103]", s);
        // Three supervisors are listed, each once, with no fourth row.
        Assert.DoesNotContain("4.", s);

        Assert.Contains("> dialled 555-0102", phone.Run("tap 2"));
    }

    [Fact]
    public void BannerTurnsRedOfflineAndRemindsToSyncBackOnline()
    {
        using var phone = Phone.Start();
        Assert.Contains("No Internet Connection - Data Not Sync", phone.Run("offline"));
        var s = phone.Run("online");
        Assert.Contains("Online - Remember to Sync your Data", s);
        Assert.Contains("Version 1.0 (1)", s);
        s = phone.Run("click Login");
        Assert.DoesNotContain("Update available", s);
        Assert.DoesNotContain("Remember to Sync", s);
    }

    [Fact]
    public void ANewerServerVersionByVersionOrderWarnsOnArrivalAndShowsTheUpdateLabel()
    {
        // IsVersionOutdated is static and shared, so it is reset before the test and in the
        // finally block to keep other tests unaffected.
        Config.AppState.IsVersionOutdated = false;
        try
        {
            using var phone = Phone.Start(o => o.AppVersion = "1.9");
            // Compared as versions, 1.10 is newer than 1.9 because 10 > 9, although as plain
            // strings "1.10" sorts before "1.9".
            lock (phone.Api!.Data()) phone.Api.Data()["appProperties"]![0]!["value"] = "1.10";
            var s = phone.Run("click Login");
            Assert.True(Config.AppState.IsVersionOutdated);
            Assert.Contains("Version 1.10 is available", s);
            Assert.Contains("Update available — download via Dalradex MDM.", s);
        }
        finally { Config.AppState.IsVersionOutdated = false; }
    }

    [Fact]
    public void OnboardingOpensOnFirstArrivalAndFromTheHelpIconOnly()
    {
        // A fresh temporary directory ensures no earlier run has already marked onboarding as
        // seen.
        var dir = Path.Combine(Path.GetTempPath(), "telviria-onboarding-" + Guid.NewGuid().ToString("N")[..8]);
        using (var phone = Phone.Start(o => o.DataDir = dir))
        {
            Assert.Contains("== modal OnboardingPage", phone.Run("click Login"));
            // Three Next clicks reach the last onboarding page, where Get Started closes it.
            for (var i = 0; i < 3; i++) phone.Run("click Next");
            Assert.DoesNotContain("== modal", phone.Run("click Get Started"));
            var s = phone.Run("click icon_help.svg");
            Assert.Contains("== modal OnboardingPage", s);
            Assert.Contains("WELCOME", s);
            Assert.Contains("[Skip]", s);
            phone.Run("back");
        }
        // A second start on the same directory remembers that onboarding was seen, so login shows
        // no modal.
        using (var phone = Phone.Start(o => o.DataDir = dir))
            Assert.DoesNotContain("== modal", phone.Run("click Login"));
    }
}
