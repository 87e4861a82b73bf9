/*
 * Drives SecsBackendService, the facade the client's view models use, against a TestHost back end,
 * and where equipment is needed against a live connection. Backend points the static
 * AppServices.Current at the host before building the service, so each test builds its service
 * through it. Results are read through the facade's DTOs, and for traffic through host.Bus.
 * Covered: connection records with the list helpers, template lookup, messages built from
 * templates, report setup sent from the parameter editor, terminal text, wafer-flow templates, and
 * script editing under the free licence.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;
using GarnoNex.SECSHost;
using SecsEquipmentStub;

namespace SecsHost.Tests.ClientLogic;

/// <summary>The client's facade as its view models use it, on the back end of a <see cref="TestHost"/>.</summary>
public class SecsBackendServiceTests
{
    private static SecsBackendService Backend(TestHost host)
    {
        // Set before the service is created, so the service works against this host's back end.
        AppServices.Current = host.Provider;
        return new SecsBackendService();
    }

    [Fact]
    public async Task Connections_are_listed_connected_and_disconnected()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        int port = TestHost.FreePort();
        using var equipment = new EquipmentStub();
        // Only this port has equipment; the "none" connection below gets another free port with
        // nothing started on it.
        equipment.Start(port);

        // Unlike ConnectionController, the facade reports the failure in its result instead of
        // throwing; the "none" record still appears in the list below.
        var refused = await backend.ConnectDeviceAsync(new ConnectDeviceRequest { ConnectionName = "none", IPAddress = "127.0.0.1", Port = TestHost.FreePort() });
        Assert.False(refused.Success);
        Assert.NotEmpty(refused.Message);
        await backend.SaveConnectionAsync(new ConnectDeviceRequest { ConnectionName = "EQ", IPAddress = "127.0.0.1", Port = port });
        // "stale" stands for an outdated entry; the refresh replaces the list and returns its new
        // count.
        var names = new ObservableCollection<string> { "stale" };
        Assert.Equal(2, await ConnectionListHelper.RefreshNamesAsync(names, backend));
        Assert.Equal(["EQ", "none"], names);
        // A name still present is kept; a missing one falls back to the first name, "EQ".
        Assert.Equal(("none", "EQ"), (ConnectionListHelper.ResolveSelection(names, "none"), ConnectionListHelper.ResolveSelection(names, "gone")));

        var record = (await backend.GetConnectionAsync("EQ"))!;
        var connected = await backend.ConnectDeviceAsync(new ConnectDeviceRequest
        {
            ConnectionName = record.Name, IPAddress = record.IPAddress!, Port = record.Port!.Value, DeviceId = record.DeviceId!.Value
        });
        Assert.True(connected.Success, connected.Message);
        Assert.True((await backend.GetDevicesAsync()).Single(d => d.Name == "EQ").IsConnected);

        await backend.DisconnectDeviceAsync("EQ");
        Assert.False((await backend.GetDevicesAsync()).Single(d => d.Name == "EQ").IsConnected);
        // A deleted record reads back as null rather than throwing.
        await backend.DeleteConnectionAsync("none");
        Assert.Null(await backend.GetConnectionAsync("none"));
    }

    [Fact]
    public async Task Templates_are_listed_with_their_stream_and_function_and_read_with_type_names()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        var names = await backend.GetTemplateNamesAsync();
        var infos = await backend.GetTemplatesWithInfoAsync();
        Assert.Equal(names, infos.Select(i => i.Name));
        Assert.Contains(infos, i => (i.Name, i.StreamNumber, i.FunctionNumber) == ("S2F31", 2, 31));

        var s10f3 = (await backend.GetTemplateAsync("S10F3"))!;
        // The template's items are listed by type name: the list, then a Bi and an A item.
        Assert.Equal(["L", "Bi", "A"], s10f3.Value.Select(b => b.DataType));
        Assert.Null(await backend.GetTemplateAsync("S99F1"));
    }

    [Fact]
    public async Task Messages_are_created_from_a_template_read_updated_and_deleted()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        var template = (await backend.GetTemplateAsync("S2F37"))!;
        // BuildS2F37("FALSE", "7,8") gives CEED false with CEIDs 7 and 8; the last argument is the
        // message name.
        var created = await backend.CreateMessageFromTemplateAsync(template, SecsReportMessageBuilder.BuildS2F37("FALSE", "7,8"), "Disable 7 and 8");
        Assert.Equal(("Disable 7 and 8", 2, 37, true), (created.Name, created.StreamNumber, created.FunctionNumber, created.ExpectsReply));

        var read = (await backend.GetMessageAsync(created.Id))!;
        var root = Assert.Single(read.Value);
        Assert.Equal("L", root.DataType);
        var items = Children(root);
        Assert.Equal(["Bo", "L"], items.Select(i => i.DataType));
        // The comma list "7,8" becomes two U4 items.
        Assert.Equal(["U4 7", "U4 8"], Children(items[1]).Select(c => $"{c.DataType} {c.Value}"));

        read.Name = "Renamed";
        Assert.Equal("Renamed", (await backend.UpdateMessageAsync(read.Id, read))!.Name);
        Assert.Contains(await backend.GetMessagesAsync(), m => m.Id == read.Id && m.Name == "Renamed");
        await backend.DeleteMessageAsync(read.Id);
        Assert.Null(await backend.GetMessageAsync(read.Id));
        // Updating a deleted message returns null.
        Assert.Null(await backend.UpdateMessageAsync(read.Id, read));

        static List<SecsMessageBodyDto> Children(SecsMessageBodyDto list) =>
            ((JsonElement)list.Value!).Deserialize<List<SecsMessageBodyDto>>(JsonSerializerOptions.Web)!;
    }

    [Fact]
    public async Task Report_setup_edited_in_the_workspace_is_sent_and_the_replies_are_read()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        string eq = await host.ConnectEquipmentAsync();
        // One editor is reused for every send, so later templates see what earlier ones set.
        var editor = new MessageParameterEditor();

        // Loads the template, fills the first parameter whose name starts with each given prefix,
        // creates and sends the message, then deletes it so that no stored message is left behind.
        async Task<SendMessageResultDto> Send(string sf, params (string Name, string Value)[] values)
        {
            var template = (await backend.GetTemplateAsync(sf))!;
            editor.ApplyTemplate(sf, sf, MessageParameterEditor.TemplateBodiesToMessageBodies(template));
            foreach (var (name, value) in values)
                editor.Parameters.First(p => p.Name.StartsWith(name)).Value = value;
            var message = await backend.CreateMessageFromTemplateAsync(template, editor.BuildParameterValues(sf, sf));
            var result = await backend.SendMessageAsync(message.Id, eq);
            await backend.DeleteMessageAsync(message.Id);
            return result;
        }

        // The link is refused (LRACK 5) unless the report it names was defined with the values typed in.
        Assert.Equal("S2F34 (B[1] 0)", (await Send("S2F33", ("RPTID", "7"), ("VIDs", "1, 2"))).Response!.ToString());
        // LRACK 0: CEID 2001 is linked to report 7.
        Assert.Equal("S2F36 (B[1] 0)", (await Send("S2F35", ("CEID", "2001"), ("RPTIDs", "7"))).Response!.ToString());
        // ERACK 0: CEID 2001 is enabled.
        Assert.Equal("S2F38 (B[1] 0)", (await Send("S2F37", ("CEIDs", "2001"))).Response!.ToString());
        editor.ApplyTemplate("S2F33", "S2F33", null);
        // Applied again with no bodies, the RPTID choices now offer 7, the report defined above.
        Assert.Contains("7", editor.Parameters.First(p => p.Name.StartsWith("RPTID")).ValueChoices!);

        // The S2F14 view finds the ECIDs the preceding S2F13 asked for in its log details.
        var s2f13 = await Send("S2F13", ("ECID", "1,2"));
        Assert.StartsWith("S2F14", s2f13.Response!.ToString());
        // The details are built from the S2F13 as sent, and the ECIDs 1 and 2 are read back from
        // them.
        var details = SecsDisplayFormatHelper.BuildMessageDetails("S2F13", "00:00:00.000", "Host → Equipment", "1", s2f13.SentContent!);
        Assert.Equal(["1", "2"], SecsBusBodyExtractor.ExtractUnsignedIdsFromListContent(details));
    }

    [Fact]
    public async Task Terminal_text_goes_out_as_S10F3_and_the_equipment_answer_is_shown()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        string eq = await host.ConnectEquipmentAsync();
        var template = (await backend.GetTemplateAsync("S10F3"))!;
        List<SecsMessageBodyDto> bodies =
        [
            new() { Label = "TID_TEXT_List", DataType = "L", Value = new List<SecsMessageBodyDto>
            {
                new() { Label = "TID", OrderPosition = 0, DataType = "Bi", Value = new byte[] { 1 } },
                new() { Label = "TEXT", OrderPosition = 1, DataType = "A", Value = "hello" }
            } }
        ];
        var message = await backend.CreateMessageFromTemplateAsync(template, bodies);
        // The reply text is checked only for the word "successfully".
        Assert.Contains("successfully", (await backend.SendMessageAsync(message.Id, eq)).Message);

        // The stub answers the terminal text with an S10F1 of its own, which shows up on the bus
        // as a MessageSent entry.
        await host.WaitForAsync(bus => bus.Any(e => e.Method == "MessageSent" && e.Args[1].ToString()!.StartsWith("S10F1")));
        var s10f1 = host.Bus.First(e => e.Method == "MessageSent" && e.Args[1].ToString()!.StartsWith("S10F1")).Args[1].ToString();
        Assert.Equal("Equipment received: hello", SecsDisplayFormatHelper.ExtractTerminalDisplayText(s10f1));
    }

    [Fact]
    public async Task Wafer_flow_steps_go_out_under_their_seeded_templates()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        string eq = await host.ConnectEquipmentAsync();
        var session = new WaferSessionParameters { CarrierId = "C7" };
        // The recipe-list step takes its path and flag from the catalog's defaults.
        Assert.True(E127SmokeInitCatalog.TryGetRecipeDefaults("S7F65_RecipeList_Verify", out var path, out var flag));
        (string Template, List<SecsMessageBodyDto> Body)[] steps =
        [
            ("GSR_ClientConnect", WaferFlowMessageBuilder.BuildClientConnectBody()),
            ("S7F65_RecipeList_Verify", WaferFlowMessageBuilder.BuildRecipeListBody(path, flag)),
            ("S16F11_Create_ProcessJob", WaferFlowMessageBuilder.BuildS16ProcessJobBody(session, 1)),
            ("GSR_UpdateSubstrateObject_Processed", WaferFlowMessageBuilder.BuildUpdateSubstrateObjectBody(session, 3, substProcState: 2)),
            ("XfrVerify", WaferFlowMessageBuilder.BuildXfrVerifyBody()),
        ];

        var sent = new Dictionary<string, string?>();
        foreach (var (name, body) in steps)
        {
            var template = await backend.GetTemplateAsync(name);
            Assert.NotNull(template);
            var message = await backend.CreateMessageFromTemplateAsync(template, body);
            var result = await backend.SendMessageAsync(message.Id, eq);
            // The failure message names the step and its error.
            Assert.True(result.Error is null && result.Response is not null, $"{name}: {result.Error}");
            sent[name] = result.SentContent;
        }

        // Carrier C7 and substrate index 3 give the ID "C7.03", sent with SubstProcState 2 as a
        // U1.
        Assert.Contains("L {A SubstrateID} {A C7.03} L {A SubstProcState} {U1 2}", sent["GSR_UpdateSubstrateObject_Processed"]);
    }

    [Fact]
    public async Task Scripts_are_managed_within_the_free_licence()
    {
        using var host = new TestHost();
        var backend = Backend(host);
        var licence = await backend.GetScriptsLicenseStatusAsync();
        Assert.Equal(("Free", false), (licence.EditionLabel, licence.HasUnlimitedScripts));

        // The sample is deleted first, because the free licence would refuse a second script.
        await backend.DeleteScriptAsync(Assert.Single(await backend.GetScriptsAsync()).Id);
        var script = await backend.CreateScriptAsync(new CreateScriptDto { Name = "Init" });
        await backend.AddScriptItemAsync(script.Id, new CreateScriptItemDto { OrderPosition = 1, Type = ScriptItemType.Message, TemplateName = "S1F1" });
        await backend.AddScriptItemAsync(script.Id, new CreateScriptItemDto { OrderPosition = 2, Type = ScriptItemType.Delay, DelayMs = 500 });
        await backend.AddScriptItemAsync(script.Id, new CreateScriptItemDto { OrderPosition = 3, Type = ScriptItemType.Message, TemplateName = "S1F13" });
        var delay = (await backend.GetScriptAsync(script.Id))!.Items[1];
        // The delay item keeps its position 2 and drops from 500 to 50 ms.
        await backend.UpdateScriptItemAsync(script.Id, delay.Id, new CreateScriptItemDto { OrderPosition = 2, Type = ScriptItemType.Delay, DelayMs = 50 });
        await backend.UpdateScriptAsync(script.Id, new CreateScriptDto { Name = "Bring-up" });
        var saved = (await backend.GetScriptAsync(script.Id))!;
        Assert.Equal(("Bring-up", "S1F1", 50, "S1F13"), (saved.Name, saved.Items[0].StreamFunction, saved.Items[1].DelayMs, saved.Items[2].StreamFunction));
        // With only this script in the store, no child script is available.
        Assert.Empty(await backend.GetAvailableChildScriptsAsync(script.Id));

        await backend.DeleteScriptItemAsync(script.Id, delay.Id);
        // Deleting the delay leaves the two message items.
        Assert.Equal(2, (await backend.GetScriptAsync(script.Id))!.Items.Count);
        await backend.DeleteScriptAsync(script.Id);
        Assert.Empty(await backend.GetScriptsAsync());
    }
}
