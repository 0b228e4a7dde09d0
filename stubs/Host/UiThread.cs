// Stands in for the phone's UI thread (Android's main looper): one thread that runs the app's work in order,
// serves as MAUI's dispatcher and SynchronizationContext, and tells the host when the app has gone idle.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace TelviRia.Host;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(Action work, bool counts)> _queue = new();
    readonly Thread _thread;
    readonly Stopwatch _clock = Stopwatch.StartNew();
    int _pending, _asyncVoids;
    long _lastWorkMs;

    public event Action<Exception>? Crashed;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
        _thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (work, counts) in _queue.GetConsumingEnumerable())
        {
            try { work(); }
            catch (Exception e) { Crashed?.Invoke(e); }
            finally
            {
                if (counts) { _lastWorkMs = _clock.ElapsedMilliseconds; Interlocked.Decrement(ref _pending); }
            }
        }
    }

    // Work that "counts" keeps the app from being idle; timer ticks and the host's own looks do not.
    void Enqueue(Action work, bool counts = true)
    {
        if (counts) Interlocked.Increment(ref _pending);
        _queue.Add((work, counts));
    }

    public T Invoke<T>(Func<T> func, bool counts = true)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } }, counts);
        return done.Task.GetAwaiter().GetResult();
    }

    // Idle: nothing queued, nothing ran for quietMs, and no async void (event handler, command) is still running;
    // one still awaiting after patienceMs of quiet is taken to wait on the user (an open popup) or on a timer.
    public void WaitIdle(Func<bool> waitsOnUser, int quietMs = 120, int patienceMs = 3000, int maxMs = 30000)
    {
        var start = _clock.ElapsedMilliseconds;
        while (_clock.ElapsedMilliseconds - start < maxMs)
        {
            Thread.Sleep(15);
            var quiet = _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastWorkMs);
            if (_pending > 0 || quiet < quietMs) continue;
            if (_asyncVoids == 0 || quiet >= patienceMs || (quiet >= 3 * quietMs && Invoke(waitsOnUser, false))) return;
        }
    }

    public override void Post(SendOrPostCallback d, object? state) => Enqueue(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return 0; });
    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() => Interlocked.Increment(ref _asyncVoids);
    public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoids);

    public void Hold(int delta) => Interlocked.Add(ref _pending, delta);
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;
    public bool Dispatch(Action action) { Enqueue(action); return true; }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _pending);
        Task.Delay(delay).ContinueWith(_ => { Enqueue(action); Interlocked.Decrement(ref _pending); });
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);
    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;

    sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        System.Threading.Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ => ui.Enqueue(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, false), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop() { _timer?.Dispose(); _timer = null; }
    }
}
