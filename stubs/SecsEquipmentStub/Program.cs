// Stand-in for SECS equipment: listens HSMS passive on 127.0.0.1:<port> and answers the host.
// Usage: dotnet run --project stubs/SecsEquipmentStub -- <port>
using SecsEquipmentStub;

int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5000;
using var equipment = new EquipmentStub();
equipment.Start(port);
Console.WriteLine($"Equipment stand-in listening (HSMS passive) on 127.0.0.1:{port}. Press Ctrl+C to stop.");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
