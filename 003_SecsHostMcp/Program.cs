using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Messaging;
using GarnoNex.SECSHost;
using GarnoNex.SECSHost.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SecsHost.Mcp.Licensing;
using SecsHost.Mcp.Resources;
using SecsHost.Mcp.Session;
using SecsHost.Mcp.Tools;

// SecsHost MCP server: the back end composed as the desktop App does (the desktop host owns
// the store; this process reads it), served over stdio. stdout carries MCP only; logs go to stderr.
Console.SetOut(Console.Error); // back-end parts log to Console.Out; the MCP transport writes the raw stdout stream
var backEnd = Bootstrap.BuildServiceProvider(sharedStoreReadOnly: true);
Bootstrap.InitializeStore(backEnd);
var secs = backEnd.GetRequiredService<ISecService>();

var builder = Host.CreateApplicationBuilder(args);
builder.Logging.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace);
builder.Services.AddSingleton(secs);
builder.Services.AddSingleton(backEnd.GetRequiredService<ISecsTrafficBus>());
builder.Services.AddSingleton(backEnd.GetRequiredService<IScriptsLicenseService>());
builder.Services.AddSingleton(backEnd.GetRequiredService<IScriptService>());
builder.Services.AddSingleton(backEnd.GetRequiredService<IMcpLicenseService>());
builder.Services.AddSingleton<McpLicenseGate>();
builder.Services.AddSingleton<HostSession>();
builder.Services.AddSingleton<DesktopHostLink>();
// The buffers subscribe in their constructors: created now, before any traffic.
builder.Services.AddSingleton(new TraceBuffer(backEnd.GetRequiredService<ISecsTrafficBus>()));
builder.Services.AddSingleton(new EventBuffer(secs, HostSession.DefaultConnectionName));

builder.Services.AddMcpServer()
    .WithStdioServerTransport()
    .WithTools<ConnectionTools>()
    .WithTools<MessageTools>()
    .WithTools<LicenseTools>()
    .WithTools<ScenarioTools>()
    .WithTools<LicensedGemTools>()
    .WithTools<ComplianceProbeTools>()
    .WithResources<SecsHostResources>();

await builder.Build().RunAsync();
