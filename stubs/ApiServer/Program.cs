// Stand-in for the back-end REST API, run on its own: dotnet ApiServer.dll [--urls http://127.0.0.1:5099]
using TelviRia.ApiServer;

var urls = Array.IndexOf(args, "--urls");
var app = urls >= 0 && urls + 1 < args.Length ? StubApi.Start(args[urls + 1]) : StubApi.Start();
Console.WriteLine($"Listening on {app.Urls.First()}");
app.WaitForShutdown();
