// STAND-IN for the SyleRen Meta Controller server: dotnet run --project stubs/MetaControllerStub -- [port]
// Listens on 127.0.0.1 (default port 5200, the MetaControllerAgentConfig default) until Ctrl+C.
using MetaControllerStub;

var port = args.Length > 0 ? int.Parse(args[0]) : 5200;
using var server = new MetaControllerStubServer(port);
Console.WriteLine($"Meta Controller stand-in listening on {server.BaseUrl} (Ctrl+C to stop)");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
await stopped.Task;
