/*
 * Exercises the back end through a TestHost that provides the services, a data directory and,
 * where needed, a stub equipment connection. Each test builds its own host, pulls controllers or
 * services from it with Get, and drives them as a caller would. The areas covered are template
 * seeding and reads, connection records and connect/disconnect, stored messages, automatic replies
 * and traffic events, scripts under the free licence tier, licence status and message
 * descriptions. Back-end events collect in host.Bus as method name and argument pairs.
 * WaitForAsync polls that list until a condition holds, so asynchronous traffic is checked by what
 * reaches the bus.
 */
using System.Text.Json;
using FactoryHostBackEnd.Controllers;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Helpers;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs;
using GarnoNex.Secs.Values;
using GarnoNex.SECSHost;
using GarnoNex.SECSHost.Helpers;
using GarnoNex.SECSHost.Licensing;

namespace SecsHost.Tests;

public class BackEndJobsTests
{
    /// <summary>
    /// Seeding runs when the host starts. Stream 11 is missing from the expected list, so templates
    /// exist for 20 streams.
    /// </summary>
    [Fact]
    public async Task Templates_are_seeded_once_for_every_stream_and_can_be_listed_and_read()
    {
        using var host = new TestHost();
        var store = host.Get<JsonDataStore>();
        int count = store.TemplateCount;
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 },
            store.GetTemplateStreams().OrderBy(s => s));

        // A second bootstrap run must leave the template count unchanged and still only one live
        // script, which shows seeding is not repeated.
        Bootstrap.InitializeStore(host.Provider);
        Assert.Equal(count, store.TemplateCount);
        Assert.Single(store.ScriptsLive);

        var templates = host.Get<SECSMessageTemplateController>();
        // Get() with no argument returns the template names, which the loop below feeds back into
        // Get(name).
        Assert.Equal(count, (await templates.Get()).Count);
        var s2f31 = await templates.Get("S2F31");
        Assert.Equal((2, 31), (s2f31.StreamNumber, s2f31.FunctionNumber));

        // A list template's items hang under its root, each at its own position.
        foreach (var name in await templates.Get())
        {
            var bodies = (await templates.Get(name)).Value;
            // A template passes when no two bodies share an OrderPosition and, if it has any List
            // body, at most one body lacks a ParentId. For example, a root at 0 with ECID at 1
            // wired to it passes, while a List plus a second unwired row fails.
            Assert.True(bodies.DistinctBy(b => b.OrderPosition).Count() == bodies.Count
                && (bodies.Count(b => b.ParentId == null) <= 1 || bodies.All(b => b.DataType != SecsValueType.List)), name);
        }
    }

    [Fact]
    public async Task Connection_records_are_saved_renamed_listed_and_deleted()
    {
        using var host = new TestHost();
        var connections = host.Get<ConnectionController>();
        await connections.SaveConnection(new SECSConnectionParameter { ConnectionName = "A", IPAddress = "127.0.0.1", Port = 5000 });
        Assert.Equal(5000, (await connections.GetConnection("A"))!.Port);

        // Saving with originalName "A" renames that record instead of adding one. A single row
        // named B remains, with port 5001 and not connected.
        await connections.SaveConnection(new SECSConnectionParameter { ConnectionName = "B", IPAddress = "127.0.0.1", Port = 5001 }, originalName: "A");
        var row = Assert.Single(await connections.GetConnectedDevices());
        Assert.Equal(("B", 5001, false), (row.Name, row.Port, row.IsConnected));

        await connections.DeleteDevice("B");
        Assert.Empty(await connections.GetConnectedDevices());

        // A damaged file stops the start; it is not read as empty and saved over.
        File.WriteAllText(Path.Combine(host.Dir, "data", "connections.json"), "[{");
        Assert.ThrowsAny<JsonException>(() => new JsonDataStore(Path.Combine(host.Dir, "data")));
    }

    [Fact]
    public async Task Connect_status_and_disconnect_against_the_equipment()
    {
        using var host = new TestHost();
        var connections = host.Get<ConnectionController>();
        // ConnectEquipmentAsync returns the name under which the stub equipment connection was
        // made.
        string name = await host.ConnectEquipmentAsync();
        Assert.True(connections.GetConnectionStatus(name));
        Assert.True((await connections.GetConnectedDevices()).Single(d => d.Name == name).IsConnected);

        Assert.True(await connections.DisconnectDevice(name));
        Assert.False(connections.GetConnectionStatus(name));

        // The test expects nothing to answer on the port FreePort returns, so connecting throws
        // and "none" never reports as connected.
        var nobody = new SECSConnectionParameter { ConnectionName = "none", IPAddress = "127.0.0.1", Port = TestHost.FreePort() };
        await Assert.ThrowsAnyAsync<Exception>(() => connections.ConnectDevice(nobody));
        Assert.False(connections.GetConnectionStatus("none"));
    }

    [Fact]
    public async Task Stored_messages_are_created_read_updated_and_deleted()
    {
        using var host = new TestHost();
        var messages = host.Get<SecsMessageController>();
        // The body item's Value is passed as a JsonElement, and reading it back yields the plain
        // string "START".
        var created = await messages.CreateSecsMessage(new SECSMessageDto
        {
            Name = "Host command", StreamNumber = 2, FunctionNumber = 41, ExpectsReply = true,
            Value = [new SECSMessageBodyDto { Label = "RCMD", DataType = SecsValueType.A, Value = JsonSerializer.SerializeToElement("START") }]
        });
        var read = await messages.GetSecsMessage(created.Id);
        Assert.Equal("START", read.Value!.Single().Value);

        created.Name = "Renamed";
        await messages.UpdateSecsMessage(created.Id, created);
        Assert.Equal("Renamed", (await messages.GetAllSecsMessages()).Single().Name);

        await messages.DeleteSecsMessage(created.Id);
        // After deletion, reading the same Id throws ArgumentException rather than returning null.
        await Assert.ThrowsAsync<ArgumentException>(() => messages.GetSecsMessage(created.Id));
    }

    [Fact]
    public async Task A_stored_message_is_sent_and_the_reply_is_decoded()
    {
        using var host = new TestHost();
        string name = await host.ConnectEquipmentAsync();
        var messages = host.Get<SecsMessageController>();
        var created = await messages.CreateSecsMessage(new SECSMessageDto { Name = "Are you there", StreamNumber = 1, FunctionNumber = 1, ExpectsReply = true });

        // The result is serialized to JSON so its "response" property can be read. The reply text
        // starts with S1F2 and contains the stub's identifier.
        var result = JsonSerializer.SerializeToElement(await messages.SendMessage(created.Id, new SendMessageRequest { DeviceName = name }));
        string response = result.GetProperty("response").GetString()!;
        Assert.StartsWith("S1F2", response);
        Assert.Contains("STUB-EQ", response);
    }

    [Fact]
    public async Task Equipment_primaries_get_their_automatic_reply_and_reach_the_traffic_bus()
    {
        using var host = new TestHost();
        string name = await host.ConnectEquipmentAsync();
        var secs = host.Get<ISecService>();
        // L builds a list value from its items. Send posts a primary stream 2 message with the
        // given function number and requires the send to succeed.
        static LValue L(params SecsValue[] items) => new(items.ToList());
        async Task Send(int function, SecsValue body) =>
            Assert.True((await secs.SendRawMessageAsync(name, new SecsMessage(2, function, body, true, 0))).Success);
        // S2F33 defines report 1 with VID 4, S2F35 links CEIDs 10 and 11 to report 1, and S2F37
        // with true and an empty list enables events.
        await Send(33, L(new U4Value(1), L(L(new U4Value(1), L(new U4Value(4))))));
        await Send(35, L(new U4Value(1), L(L(new U4Value(10), L(new U4Value(1))), L(new U4Value(11), L(new U4Value(1))))));
        await Send(37, L(new BoValue(true), L()));
        // S5F3 carries byte 0x80 and alarm id 2. S2F41 then sends the command DEMO-FIRE, after
        // which the test waits for the equipment's S6F11 and S5F1 traffic.
        Assert.True((await secs.SendRawMessageAsync(name, new SecsMessage(5, 3, L(new BiValue(new byte[] { 0x80 }), new U4Value(2)), true, 0))).Success);
        await Send(41, L(new AValue("DEMO-FIRE"), L()));

        // The equipment sends its second S6F11 only once the host's automatic S6F12 has answered the first.
        static IEnumerable<string> Received(IEnumerable<(string Method, object[] Args)> bus, string sf) => bus.Where(e => e.Method == "MessageSent" && Equals(e.Args[0], "Rx")
            && e.Args[1].ToString()!.StartsWith(sf)).Select(e => e.Args[1].ToString()!.Split("|TID")[0]);
        // Waits until two event reports and two alarm reports have arrived.
        await host.WaitForAsync(bus => Received(bus, "S6F11").Count() == 2 && Received(bus, "S5F1 ").Count() == 2);
        // The alarm's set (ALCD 0x81) and clear (0x01) read differently.
        Assert.Equal(2, Received(host.Bus.ToArray(), "S5F1 ").Distinct().Count());
        // Every traffic event's third argument is a time-of-day string such as 12:34:56.789.
        Assert.All(host.Bus.Where(e => e.Method == "MessageSent"),
            e => Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3}$", Assert.IsType<string>(e.Args[2])));
    }

    [Fact]
    public async Task Scripts_are_managed_within_the_free_tier()
    {
        using var host = new TestHost();
        var scripts = host.Get<ScriptController>();
        // The host seeds one sample script. Under the free tier, both a second script and a
        // child-script item are refused with ScriptsLicenseException.
        var sample = Assert.Single(await scripts.GetAllScripts());
        Assert.Equal(SampleScriptSeed.SampleScriptName, sample.Name);
        await Assert.ThrowsAsync<ScriptsLicenseException>(() => scripts.CreateScript(new CreateScriptDto { Name = "Second" }));
        await Assert.ThrowsAsync<ScriptsLicenseException>(() => scripts.AddScriptItem(sample.Id,
            new CreateScriptItemDto { OrderPosition = 1, Type = ScriptItemType.Script, ChildScriptId = sample.Id }));

        // Deleting the sample frees the single slot, so creating "Init" succeeds.
        await scripts.DeleteScript(sample.Id);
        var script = await scripts.CreateScript(new CreateScriptDto { Name = "Init" });
        await scripts.AddScriptItem(script.Id, new CreateScriptItemDto { OrderPosition = 1, Type = ScriptItemType.Message, TemplateName = "S1F1" });
        // S99F1 names no template, so adding it throws ArgumentException, while S1F1 was accepted.
        await Assert.ThrowsAsync<ArgumentException>(() => scripts.AddScriptItem(script.Id,
            new CreateScriptItemDto { OrderPosition = 2, Type = ScriptItemType.Message, TemplateName = "S99F1" }));
        var updated = await scripts.UpdateScript(script.Id, new UpdateScriptDto { Name = "Bring-up" });
        Assert.Equal(("Bring-up", "S1F1"), (updated.Name, updated.Items.Single().StreamFunction));

        // ValidateScript returns an object whose isValid property is read through JSON
        // serialization.
        Assert.True(JsonSerializer.SerializeToElement(await scripts.ValidateScript(script.Id)).GetProperty("isValid").GetBoolean());
        var dependencies = await scripts.GetScriptDependencies(script.Id);
        Assert.False(dependencies.HasCircularReferences);
        Assert.Empty(dependencies.ReferencedByScripts);

        await scripts.DeleteScript(script.Id);
        Assert.Empty(await scripts.GetAllScripts());
    }

    [Fact]
    public async Task A_controlled_run_steps_on_next_and_stops()
    {
        using var host = new TestHost();
        string name = await host.ConnectEquipmentAsync();
        var scripts = host.Get<ScriptController>();
        int id = (await scripts.GetAllScripts()).Single().Id;

        // The test waits for a ScriptWaitingForUser event whose second argument is 1 and continues
        // once. It then waits for one with 3, by which point an S1F14 has been sent.
        await scripts.RunScript(id, new RunScriptRequest { DeviceName = name, SingleStepMode = true });
        await host.WaitForAsync(bus => bus.Any(e => e.Method == "ScriptWaitingForUser" && Equals(e.Args[1], 1)));
        await scripts.ContinueScriptExecution(id);
        await host.WaitForAsync(bus => bus.Any(e => e.Method == "ScriptWaitingForUser" && Equals(e.Args[1], 3)));
        Assert.Contains(host.Bus, e => e.Method == "MessageSent" && e.Args[1].ToString()!.StartsWith("S1F14"));

        await scripts.StopControlledExecution(id);
        await host.WaitForAsync(bus => bus.Any(e => e.Method == "ScriptStopped"));
        // After the stop there is no paused run to continue, so ContinueScriptExecution throws
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => scripts.ContinueScriptExecution(id));
    }

    [Fact]
    public async Task The_seeded_sample_script_runs_directly_and_a_direct_run_can_be_stopped()
    {
        using var host = new TestHost();
        string name = await host.ConnectEquipmentAsync();
        var scripts = host.Get<ScriptController>();
        int id = (await scripts.GetAllScripts()).Single().Id;

        // A direct run of the sample script against the stub completes all 9 items.
        var summary = await scripts.ExecuteScript(id, dryRun: false, name);
        Assert.Equal(ScriptExecutionStatus.Completed, summary.Status);
        Assert.Equal(9, summary.CompletedItems);

        // Clearing the bus makes the wait below see only events from the second run.
        host.Bus.Clear();
        // The second run starts without being awaited and is stopped once its first item
        // completes. Awaited afterwards, it reports Cancelled with fewer than 9 completed items.
        var run = scripts.ExecuteScript(id, dryRun: false, name);
        await host.WaitForAsync(bus => bus.Any(e => e.Method == "ScriptItemCompleted"));
        await scripts.StopScriptExecution(id);
        var stopped = await run;
        Assert.Equal(ScriptExecutionStatus.Cancelled, stopped.Status);
        Assert.True(stopped.CompletedItems < 9);
    }

    [Fact]
    public void Licence_status_stays_free_or_trial_and_install_refuses_an_invalid_clic()
    {
        using var host = new TestHost();
        var scriptsLicence = host.Get<ScriptsLicenseController>();
        var mcpLicence = host.Get<IMcpLicenseService>();
        Assert.Equal("Free", scriptsLicence.GetStatus().EditionLabel);
        var trial = mcpLicence.GetStatus();
        // The MCP trial depends on the machine. Without a preferred security id the mode is
        // Expired; otherwise it is a fresh 30-day Trial.
        if (MachineIdentity.GetPreferredSecurityId() is null)
            Assert.Equal(McpLicenseMode.Expired, trial.Mode);
        else
            Assert.Equal((McpLicenseMode.Trial, 30), (trial.Mode, trial.DaysRemaining));

        string invalid = Path.Combine(host.Dir, "invalid.clic");
        File.WriteAllText(invalid, "not a licence");
        // A file of non-licence text installs nothing. Scripts stay limited, the edition is still
        // Free after Refresh, and the MCP mode does not become Licensed.
        Assert.False(scriptsLicence.InstallFromFile(invalid).HasUnlimitedScripts);
        scriptsLicence.Refresh();
        Assert.Equal("Free", scriptsLicence.GetStatus().EditionLabel);
        Assert.NotEqual(McpLicenseMode.Licensed, mcpLicence.InstallFromFile(invalid).Mode);
    }

    [Fact]
    public void Message_descriptions_come_from_the_shipped_seed()
    {
        using var host = new TestHost();
        // Lookups go by stream and function: S1F13 resolves to its name, while stream 99 gives the
        // fallback text.
        Assert.Equal("Establish Communications Request", MessageDescriptionHelper.GetMessageTypeDescription(1, 13));
        Assert.Equal("Unknown Message Type", MessageDescriptionHelper.GetMessageTypeDescription(99, 1));
    }
}
