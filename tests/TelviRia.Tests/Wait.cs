namespace TelviRia.Tests;

// What the app does on its timers (tracking ticks, debounced saves) is awaited by polling: a loaded machine runs them late.
static class Wait
{
    public static void Until(Func<bool> done, int seconds = 15)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !done() && DateTime.UtcNow < end;) Thread.Sleep(100);
    }
}
