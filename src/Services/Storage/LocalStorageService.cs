/*
 * Keeps the app's local data (technician, work orders, option lists, event configs and events) as
 * observable properties, each mirrored to its own JSON file in the app data directory. The
 * constructor loads every file synchronously. After that, replacing a property runs its generated
 * change handler, which schedules a debounced write of the new value. Writes go through a per-file
 * semaphore, so two saves of one file never overlap, while saves of different files can run at
 * once. In-place list edits raise no change handler, so AddEvent, SaveEvents and SaveWorkOrders
 * save explicitly.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text.Json;

using CommunityToolkit.Mvvm.ComponentModel;
using TelviRia.Models.Domain;
using TelviRia.Models.Bradezo;
using TelviRia.Services.EmailService;

namespace TelviRia.Services.Storage;

public partial class LocalStorageService : ObservableObject, IStorageService, IDisposable
{
    #region Services

    private readonly IEmailService _emailService;

    #endregion

    #region Files

    private const string TechnicianFileName = "technician.json";
    private const string TicketsFileName = "tickets.json";
    private const string ExitReasonFileName = "exitReasons.json";
    private const string PrecipitationFileName = "precipitations.json";
    private const string WindDirectionFileName = "windDirections.json";
    private const string ProblemFileName = "problems.json";
    private const string EventConfigsFileName = "eventConfigs.json";
    private const string EventsFileName = "events.json";

    #endregion
    
    #region Observable Properties

    /// <summary>
    /// Null when technician.json is missing or unreadable; replacing it schedules a debounced save
    /// of the new value, null included.
    /// </summary>
    [ObservableProperty] private Technician? technician;

    [ObservableProperty] private List<ExitReason> exitReasonOptions;

    [ObservableProperty] private List<Precipitation> precipitationOptions;

    [ObservableProperty] private bool isBusy;

    #endregion

    #region Non-Observable Properties

    /// <summary>
    /// One SemaphoreSlim(1,1) per file name, created on the first save of that file; Dispose
    /// releases them all.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _fileLocks = new();
    /// <summary>
    /// Pending debounced saves keyed by file name; each file has at most one entry, and a newer
    /// call cancels and replaces the older token.
    /// </summary>
    private readonly Dictionary<string, CancellationTokenSource> _debouncers = new();
    /// <summary>
    /// True only while the constructor runs LoadData, so assigning the loaded values does not
    /// schedule saves that would rewrite the files just read.
    /// </summary>
    private bool _isFirstLoad = true;

    #endregion

    #region Collections

    [ObservableProperty] private ObservableCollection<WorkOrder> workOrders = new();

    [ObservableProperty] private List<WindDirection> windDirectionOptions = new();

    [ObservableProperty] private List<Problem> problemOptions = new();

    [ObservableProperty] private List<EventConfig> eventConfigs = new();

    [ObservableProperty] private List<Event> events = new();

    #endregion


    public LocalStorageService(IEmailService emailService)
    {
        _emailService = emailService;
        // Runs synchronously on the constructing thread, so construction blocks until every file
        // has been read.
        LoadData();
    }


    private void LoadData()
    {
        Technician = LoadFromFile<Technician>(TechnicianFileName);

        // A missing, blank or malformed file yields null, which is replaced by an empty collection
        // so consumers see no null collections right after load.
        WorkOrders = LoadFromFile<ObservableCollection<WorkOrder>>(TicketsFileName) ?? [];
        
        ExitReasonOptions = LoadFromFile<List<ExitReason>>(ExitReasonFileName) ?? [];

        PrecipitationOptions = LoadFromFile<List<Precipitation>>(PrecipitationFileName) ?? [];

        WindDirectionOptions = LoadFromFile<List<WindDirection>>(WindDirectionFileName) ?? [];

        ProblemOptions = LoadFromFile<List<Problem>>(ProblemFileName) ?? [];

        EventConfigs = LoadFromFile<List<EventConfig>>(EventConfigsFileName) ?? [];

        Events = LoadFromFile<List<Event>>(EventsFileName) ?? [];
        
        // Cleared last, because any assignment above would otherwise fire its change handler and
        // queue a write.
        _isFirstLoad = false;
    }

    public async Task SaveWorkOrders()
    {
        await SaveToFileAsync(TicketsFileName, WorkOrders);
    }

    public async Task SaveEvents()
    {
        // ToList hands the serializer a copy, so later edits to Events do not change what is
        // written.
        await SaveToFileAsync(EventsFileName, Events?.ToList());
    }

    public async Task DeleteTechnicianAsync(int technicianPK)
    {
        if (Technician?.TechnicianPK == technicianPK)
            Technician = null;

        // All work orders are dropped, not only the removed technician's; this and the Events
        // assignment also fire change handlers that queue debounced saves on top of the immediate
        // saves below.
        WorkOrders = [];
        Events = Events?.Where(e => e.TechnicianPK != technicianPK).ToList() ?? [];

        await SaveWorkOrders();
        await SaveEvents();
    }
    
    public void Clear()
    {
        // Pending saves are cancelled before the data is emptied, so writes queued from earlier
        // values do not land after the deletes below.
        CancelAndClearDebouncers();

        Technician = null;

        // Lists are emptied in place, which raises no change handler; their files are removed
        // below instead. Work orders and tickets.json are left as they are.
        ExitReasonOptions?.Clear();
        
        PrecipitationOptions?.Clear();
        
        WindDirectionOptions?.Clear();

        ProblemOptions?.Clear();
        
        EventConfigs?.Clear();
        
        Events?.Clear();
        
        DeleteFile(TechnicianFileName);
        DeleteFile(ExitReasonFileName);
        DeleteFile(PrecipitationFileName);
        DeleteFile(WindDirectionFileName);
        DeleteFile(ProblemFileName);
        DeleteFile(EventConfigsFileName);
        DeleteFile(EventsFileName);
    }

    public void Dispose()
    {
        // Cancelling drops any save still waiting out its delay, so a change made less than the
        // delay before disposal is not written.
        CancelAndClearDebouncers();
        foreach (var sem in _fileLocks.Values)
        {
            sem.Dispose();
        }

        _fileLocks.Clear();
    }

    private void CancelAndClearDebouncers()
    {
        foreach (var cts in _debouncers.Values)
        {
            cts.Cancel();
            cts.Dispose();
        }

        _debouncers.Clear();
    }

    /// <summary>
    /// GetOrAdd may run the factory more than once under contention, but every caller receives the
    /// single stored semaphore.
    /// </summary>
    private SemaphoreSlim GetFileLock(string filename) =>
        _fileLocks.GetOrAdd(filename, _ => new SemaphoreSlim(1, 1));

    private async Task SaveToFileAsync<T>(string filename, T data)
    {
        // Acquire lock for this specific file
        var fileLock = GetFileLock(filename);
        // Serialization and the whole-file write happen on a pool thread while the lock is held;
        // releasing in finally keeps a failed write from blocking later saves of the same file.
        await fileLock.WaitAsync();
        try
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, filename);
            await Task.Run(async () =>
            {
                var json = JsonSerializer.Serialize(data);
                await File.WriteAllTextAsync(path, json);
            });
        }
        finally
        {
            fileLock.Release();
        }
    }

    public void AddEvent(Event? evt)
    {
        Events ??= [];
        // Adding in place does not raise OnEventsChanged, so the save is requested here with a
        // snapshot copy.
        Events.Add(evt);
        DebouncedSave(EventsFileName, Events.ToList());
    }

    /// <summary>
    /// Debounces file saves. Each call cancels any pending save for that file
    /// and schedules a new one after the delay.
    /// </summary>
    private void DebouncedSave<T>(string filename, T data, int delayMs = 300)
    {
        // Cancel any pending save for this file
        if (_debouncers.TryGetValue(filename, out var existingCts))
        {
            existingCts.Cancel();
            existingCts.Dispose();
        }

        // Example: calls at 0, 100 and 200 ms each cancel the previous token, so only the last
        // call's data is written, at about 500 ms.
        var cts = new CancellationTokenSource();
        _debouncers[filename] = cts;

        // The data captured at this call is what gets written, not the property's value when the
        // delay ends.
        _ = Task.Run(async () =>
        {
            try
            {
                // A cancelled token makes Task.Delay throw, which is caught below, so a superseded
                // call never reaches the save.
                await Task.Delay(delayMs, cts.Token);
                await SaveToFileAsync(filename, data);
            }
            catch (OperationCanceledException)
            {
                // Debounced away, ignore
            }
        });
    }

    private static T? LoadFromFile<T>(string filename)
    {
        string path = Path.Combine(FileSystem.AppDataDirectory, filename);
        // default is null for the reference types used here, and LoadData substitutes empty
        // collections.
        if (!File.Exists(path)) return default;
        string json = File.ReadAllText(path);
        if (string.IsNullOrWhiteSpace(json)) return default;
        // Any deserialization error is swallowed and treated like a missing file, so a corrupt
        // file reads as no data until the next save of that property replaces it.
        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch
        {
            return default;
        }
    }

    private static void DeleteFile(string filename)
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, filename);
        // A file that does not exist is skipped, so Clear can run on an empty store.
        if (File.Exists(path))
            File.Delete(path);
    }

    public async Task EmailBackup()
    {
        // Technician may be null, which leaves the name blank in the subject and body.
        var subject = $"JSON database: {Technician?.FullName}";
        var recipients = new List<string> { "developers@vendor.example" };

        var body = new System.Text.StringBuilder()
            .AppendLine($"User: {Technician?.FullName}")
            .AppendLine($"Make/Model: {DeviceInfo.Current.Manufacturer}/{DeviceInfo.Current.Model}")
            .AppendLine($"OS Version: {DeviceInfo.Current.VersionString}")
            .AppendLine($"App Version: {AppInfo.Current.VersionString} ({AppInfo.Current.BuildString})")
            .ToString();

        // The files are attached as they are on disk; changes still waiting in a debounced save
        // are not included.
        var path = Path.Combine(FileSystem.AppDataDirectory, TicketsFileName);
        var eventsPath = Path.Combine(FileSystem.AppDataDirectory, EventsFileName);

        var file = new Microsoft.Maui.ApplicationModel.Communication.EmailAttachment(path);
        var eventsFile = new Microsoft.Maui.ApplicationModel.Communication.EmailAttachment(eventsPath);
        var files = new List<Microsoft.Maui.ApplicationModel.Communication.EmailAttachment> { file, eventsFile };

        await _emailService.SendEmailAsync(subject, body, recipients, files);
    }

    #region Property Change Handlers

    /// <summary>
    /// Generated by ObservableProperty, this runs only when the new value differs from the old one.
    /// Each handler below follows the same pattern for its own file.
    /// </summary>
    partial void OnTechnicianChanged(Technician? value)
    {
        if (!_isFirstLoad)
            DebouncedSave(TechnicianFileName, value);
    }

    partial void OnWorkOrdersChanged(ObservableCollection<WorkOrder> value)
    {
        if (!_isFirstLoad)
            DebouncedSave(TicketsFileName, value);
    }

    partial void OnExitReasonOptionsChanged(List<ExitReason> value)
    {
        if (!_isFirstLoad)
            DebouncedSave(ExitReasonFileName, value);
    }

    partial void OnPrecipitationOptionsChanged(List<Precipitation> value)
    {
        if (!_isFirstLoad)
            DebouncedSave(PrecipitationFileName, value);
    }

    partial void OnWindDirectionOptionsChanged(List<WindDirection> value)
    {
        if (!_isFirstLoad)
            DebouncedSave(WindDirectionFileName, value);
    }

    partial void OnProblemOptionsChanged(List<Problem> value)
    {
        if (!_isFirstLoad)
            DebouncedSave(ProblemFileName, value);
    }

    partial void OnEventConfigsChanged(List<EventConfig> value)
    {
        if (!_isFirstLoad)
            DebouncedSave(EventConfigsFileName, value);
    }

    partial void OnEventsChanged(List<Event> value)
    {
        // Saved as a copy, matching AddEvent and SaveEvents.
        if (!_isFirstLoad)
            DebouncedSave(EventsFileName, value?.ToList());
    }

    #endregion
}
