// Stands in for the phone's screen and finger: starts the app on the host phone and reads one command a line
// (see Phone.Run); args: [--api URL] [--data DIR].
using TelviRia.Host;

using var phone = Phone.Start(o =>
{
    for (var i = 0; i + 1 < args.Length; i += 2)
        if (args[i] == "--api") o.ApiUrl = args[i + 1];
        else if (args[i] == "--data") o.DataDir = args[i + 1];
});
Console.WriteLine(phone.Show());
while (Console.ReadLine() is { } line && !line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
{
    try { Console.WriteLine(phone.Run(line)); }
    catch (Exception e) { Console.WriteLine("! " + e.Message); }
}
