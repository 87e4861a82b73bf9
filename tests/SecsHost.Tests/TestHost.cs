/*
 * Builds the back end's service provider inside a per-test temporary folder, and gives tests a
 * scoped resolver, a record of traffic-bus publications and a polling wait over that record. The
 * constructor order matters: the environment variable and the settings file are written before
 * Bootstrap builds the provider, so the composed services see the temporary paths, and the bus
 * handler is attached last, so every publication after construction lands in Bus.
 * ConnectEquipmentAsync starts an EquipmentStub on a port from FreePort and connects to it through
 * the resolved ConnectionController; tests then use WaitForAsync to poll Bus.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using FactoryHostBackEnd.Controllers;
using FactoryHostBackEnd.Messaging;
using FactoryHostBackEnd.Models;
using GarnoNex.SECSHost;
using Microsoft.Extensions.DependencyInjection;
using SecsEquipmentStub;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecsHost.Tests;

/// <summary>
/// The back end as the programs compose it (Bootstrap, InitializeStore), with its data directory
/// (SECSHost.appsettings.json beside the binary) and LocalApplicationData (licences) in a temporary folder.
/// Records every traffic-bus publication; can start the equipment stand-in on a free 127.0.0.1 port.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// Created once per host, and every Get resolves from it, so scoped services are shared by all
    /// calls within one test.
    /// </summary>
    private readonly IServiceScope _scope;
    private EquipmentStub? _equipment;

    public TestHost()
    {
        Dir = Directory.CreateTempSubdirectory("secshost-tests-").FullName;
        // This variable and the settings file below are process-wide, so two hosts running at once
        // would overwrite each other; the assembly attribute above turns test parallelization off.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Dir, "local"));
        // The settings file goes into the test binary's own directory, replacing any file left by
        // an earlier host, and points DataDirectory at a data folder under the temporary folder.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "SECSHost.appsettings.json"),
            JsonSerializer.Serialize(new { DataDirectory = Path.Combine(Dir, "data") }));
        Provider = Bootstrap.BuildServiceProvider();
        Bootstrap.InitializeStore(Provider);
        _scope = Provider.CreateScope();
        // ConcurrentQueue lets publications be enqueued from any thread while tests take snapshots
        // of it.
        Get<ISecsTrafficBus>().MessagePublished += (method, args) => Bus.Enqueue((method, args));
    }

    public string Dir { get; }
    public IServiceProvider Provider { get; }
    public ConcurrentQueue<(string Method, object[] Args)> Bus { get; } = new();

    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    public static int FreePort()
    {
        // Binding port 0 lets the OS choose an unused loopback port, which is read back from
        // LocalEndpoint; the listener is then released so the caller can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the equipment stand-in and connects to it through ConnectionController.</summary>
    public async Task<string> ConnectEquipmentAsync()
    {
        int port = FreePort();
        _equipment = new EquipmentStub();
        _equipment.Start(port);
        var parameter = new SECSConnectionParameter { ConnectionName = "EQ", IPAddress = "127.0.0.1", Port = port };
        // Fails the test at once if ConnectDevice returns false; otherwise the connection name is
        // handed back to the caller.
        Assert.True(await Get<ConnectionController>().ConnectDevice(parameter));
        return parameter.ConnectionName;
    }

    public async Task WaitForAsync(Func<IEnumerable<(string Method, object[] Args)>, bool> condition)
    {
        // Polls up to 200 times at 50 ms, about 10 seconds in all, each time on a snapshot array
        // so that enqueues during a check cannot disturb it.
        for (int i = 0; i < 200 && !condition(Bus.ToArray()); i++)
        {
            await Task.Delay(50);
        }
        // Checks again after the loop so the assertion reports the final state; this also covers a
        // condition that turned true only on the last delay.
        Assert.True(condition(Bus.ToArray()), "the traffic bus did not show the expected publication");
    }

    public void Dispose()
    {
        // The scope is disposed before its root provider, the stub after that, and the folder
        // last; an IOException from the delete, such as one caused by a file still open, is
        // ignored.
        _scope.Dispose();
        (Provider as IDisposable)?.Dispose();
        _equipment?.Dispose();
        try { Directory.Delete(Dir, recursive: true); } catch (IOException) { }
    }
}
