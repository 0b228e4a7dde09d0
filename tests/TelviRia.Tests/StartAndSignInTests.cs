/*
 * Drives a simulated phone through start-up, sign-in, session recovery and error dialogs. Each
 * test sends text commands to Phone.Run and checks the screen text it returns, the app's storage
 * service, and the in-process API server's JSON data. Every test starts its own Phone and disposes
 * it. Tests that need unsent work first build a data directory with DataDirWithUnsentWork, then
 * start a new phone on that directory so start-up finds the saved state. Reads and writes of the
 * server's JSON are taken under a lock on that same object.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TelviRia.ApiServer;
using TelviRia.Host;
using TelviRia.Models.Bradezo;
using TelviRia.Models.Domain;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Storage;

namespace TelviRia.Tests;

public class StartAndSignInTests
{
    /// <summary>
    /// Resolves the storage service from the phone's service container, so tests can read the
    /// technician and events the app holds.
    /// </summary>
    static IStorageService Storage(Phone phone) => phone.App.Services.GetRequiredService<IStorageService>();

    /// <summary>
    /// Data returns the server's JSON store itself, so callers lock it before touching it.
    /// </summary>
    static JsonObject Server(Phone phone) => phone.Api!.Data();

    /// <summary>
    /// Starting a new Phone on an existing DataDir stands for reopening the app with whatever the
    /// earlier phone saved there.
    /// </summary>
    static Phone Restart(string dataDir) => Phone.Start(o => o.DataDir = dataDir);

    // A phone on which the technician signed in and started ticket 7003, closed before it was uploaded.
    static string DataDirWithUnsentWork()
    {
        // This phone is disposed when the method returns, and only its DataDir is handed on for
        // Restart to reuse.
        using var phone = Phone.Start();
        // Skip passes the screen shown after sign-in, the two taps pick the first work order and
        // then its third ticket, and Confirm starts that ticket.
        foreach (var command in new[] { "click Login", "click Skip", "tap 1", "tap 3", "click Confirm" })
            phone.Run(command);
        var saved = Path.Combine(phone.Options.DataDir, "files", "technician.json");
        // Returning before technician.json holds key 101 would let the restart find no saved
        // technician.
        Wait.Until(() => File.Exists(saved) && File.ReadAllText(saved).Contains("101")); // saved 300 ms after it changed
        return phone.Options.DataDir;
    }

    [Fact]
    public void StartShowsTheSplashAsksForLocationThenOpensLogin()
    {
        using var phone = Phone.Start();
        // Show gives the first page before any command has run, and the "show" command then
        // renders the page reached after the location prompt.
        Assert.StartsWith("== MainPage", phone.Show());
        var screen = phone.Run("show");

        Assert.Contains("== LoginPage \"Login\"", screen);
        Assert.Contains("title: Login | STAGING", screen);
        Assert.Contains("> permission location: granted", screen);
    }

    [Fact]
    public void SignInLandsOnSyncedWorkOrdersAndFiresTheLoginEvent()
    {
        using var phone = Phone.Start();
        var screen = phone.Run("click Login");

        Assert.Contains("== WorkOrdersPage", screen);
        Assert.Contains("Riverside Golf Club", screen);
        Assert.Equal(101, Storage(phone).Technician?.TechnicianPK);
        lock (Server(phone))
            Assert.Contains(Server(phone)["events"]!.AsArray(), e => (string?)e!["eventTypePK"] == "login" && (int?)e["technicianPK"] == 101);
    }

    [Fact]
    public void CancelledSignInStaysSilentlyAFailedOneShowsTheErrorAndOnlyASignedInTechnicianReplacesTheOldOnesData()
    {
        // Technician 55 and its login event are seeded on the UI thread. The lambda returns 0 only
        // because Invoke is given a function with a result.
        using var phone = Phone.Start();
        phone.Run("show");
        var storage = Storage(phone);
        phone.Ui.Invoke(() =>
        {
            storage.Technician = new Technician { FirstName = "Old", LastName = "Tech", MobileUserName = "old", TechnicianPK = 55 };
            storage.AddEvent(new Event { EventTypePK = Event.TYPE_LOGIN, TechnicianPK = 55 });
            return 0;
        });

        // CancelNext makes the next sign-in report a cancellation, which must open no modal.
        phone.SignIn.CancelNext = true;
        var screen = phone.Run("click Login");
        Assert.Contains("> sign-in cancelled", screen);
        Assert.DoesNotContain("== modal", screen);

        // The server has no technician for this object ID, so sign-in fails and technician 55's
        // data must be left in place.
        phone.Options.TechnicianOid = "99999999-9999-9999-9999-999999999999";
        screen = phone.Run("click Login");
        Assert.Contains("== modal PopupPage", screen);
        Assert.Contains("Sign-in failed.", screen);
        Assert.Equal(55, storage.Technician?.TechnicianPK);
        Assert.Contains(storage.Events, e => e.TechnicianPK == 55);

        phone.Run("click OK");
        // A fresh PhoneOptions supplies the default ID, which signs in as technician 101.
        phone.Options.TechnicianOid = new PhoneOptions().TechnicianOid;
        Assert.Contains("== WorkOrdersPage", phone.Run("click Login"));
        Assert.Equal(101, storage.Technician?.TechnicianPK);
        // Only a successful sign-in as another technician removes 55's events, and none of them
        // reaches the server.
        Assert.DoesNotContain(storage.Events, e => e.TechnicianPK == 55);
        lock (Server(phone))
            Assert.DoesNotContain(Server(phone)["events"]!.AsArray(), e => (int?)e!["technicianPK"] == 55);
    }

    [Fact]
    public void StartWithUnsentWorkOpensSessionRecoveryWhoseRestoreRefreshesSilently()
    {
        using var phone = Restart(DataDirWithUnsentWork());
        Assert.Contains("title: Session Recovery | STAGING", phone.Run("show"));
        var screen = phone.Run("click Restore Work Order");

        Assert.Contains("== WorkOrdersPage", screen);
        // No "signed in as" line means the saved session was refreshed without an interactive
        // sign-in.
        Assert.DoesNotContain("signed in as", screen);
    }

    [Fact]
    public void RestoreWithoutASessionSignsInAgainAndAcceptsOnlyTheSameTechnician()
    {
        using var phone = Restart(DataDirWithUnsentWork());
        // Deleting the account file removes the saved session, so Restore must sign in again. Here
        // the server is given technician 102 and sign-in returns it.
        File.Delete(Path.Combine(phone.Options.DataDir, "account"));
        lock (Server(phone))
            Server(phone)["technicians"]!["22222222-2222-2222-2222-222222222222"] =
                JsonNode.Parse("""{"technicianPk":102,"userPkNavigation":{"firstName":"Bo","lastName":"Lind"}}""");
        phone.Options.TechnicianOid = "22222222-2222-2222-2222-222222222222";

        var screen = phone.Run("click Restore Work Order");
        // A technician other than the owner of the unsent work is refused with the generic error,
        // and the app stays on Session Recovery.
        Assert.Contains("An unexpected error occurred.", screen);
        Assert.Contains("== SessionRecoveryPage", screen);

        phone.Run("click OK");
        // The file is deleted again so the retry also has to sign in, this time as the default
        // technician 101.
        File.Delete(Path.Combine(phone.Options.DataDir, "account"));
        phone.Options.TechnicianOid = new PhoneOptions().TechnicianOid;
        screen = phone.Run("click Restore Work Order");
        Assert.Contains("> signed in as", screen);
        Assert.Contains("== WorkOrdersPage", screen);
    }

    [Fact]
    public void SessionRecoveryMailsTheDataCancelClosesTheAppAndGoToLoginDropsTheUnsentWork()
    {
        // One directory serves three restarts, so each phone sees what the previous one left
        // behind.
        var dataDir = DataDirWithUnsentWork();
        using (var phone = Restart(dataDir))
        {
            phone.Run("click Email Data");
            var mail = Assert.Single(phone.Device.Emails);
            // The attachments are the saved tickets file and then the events file, in that order.
            Assert.Equal(["tickets.json", "events.json"], mail.Attachments!.Select(a => Path.GetFileName(a.FullPath)));
            Assert.Contains("> app closed", phone.Run("click Cancel"));
        }
        // Go To Login drops the unsent work, so the third start goes straight to login instead of
        // recovery.
        using (var phone = Restart(dataDir))
            Assert.Contains("== LoginPage", phone.Run("click Go To Login"));
        using (var phone = Restart(dataDir))
            Assert.Contains("== LoginPage", phone.Run("show"));
    }

    [Fact]
    public void ErrorDialogOkClosesItAndSendMailsTheErrorLog()
    {
        // With Online false, sign-in fails with a network error, which opens the error dialog.
        using var phone = Phone.Start(o => o.Online = false);
        phone.Run("click Login");
        Assert.DoesNotContain("== modal", phone.Run("click OK"));
        Assert.Empty(phone.Device.Emails);

        phone.Run("click Login");
        Assert.DoesNotContain("== modal", phone.Run("click Send error log"));
        var mail = Assert.Single(phone.Device.Emails);
        Assert.Contains("Context: Sign-in failed.", mail.Body);
        Assert.Contains("Message: Network is unreachable", mail.Body);
        // A short log goes in the mail body, so nothing is attached.
        Assert.Empty(mail.Attachments!);
    }

    [Fact]
    public void ALongErrorLogIsAttachedAsAFileAndWithoutAnEmailAppTheUserIsTold()
    {
        // 100,001 characters is long enough that the body ends with the truncation note and the
        // full text goes into an attachment.
        var longMessage = new string('x', 100_001);
        // The same steps run once with an e-mail app and once without one.
        foreach (var emailApp in new[] { true, false })
        {
            using var phone = Phone.Start(o => o.EmailApp = emailApp);
            phone.Run("show");
            var dialogs = phone.App.Services.GetRequiredService<IAlertDialogService>();
            // The error dialog is opened directly through the service on the UI thread instead of
            // provoking a real failure.
            phone.Ui.Invoke(() => dialogs.ShowErrorDialogAsync("Sync failed.", new Exception(longMessage)));
            var screen = phone.Run("click Send error log");

            if (emailApp)
            {
                var mail = Assert.Single(phone.Device.Emails);
                Assert.EndsWith("[Truncated log content due to length]", mail.Body);
                Assert.Contains(longMessage, File.ReadAllText(Assert.Single(mail.Attachments!).FullPath));
            }
            else Assert.Contains("E-mail is not set up on this device.", screen);
        }
    }
}
