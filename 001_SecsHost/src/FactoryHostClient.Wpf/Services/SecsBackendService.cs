/*
 * Each method resolves its controller when it is called, so AppServices.Current must already hold
 * the provider with the controller registered, or GetRequiredService throws. Arguments go one way
 * through Convert and results the other, so a DTO property reaches the other side only when its
 * name matches under the web naming rules, ignoring case. Controller errors reach the caller,
 * except in two cases: an ArgumentException on single-message reads and updates becomes null, and
 * any exception while connecting becomes a false result. The two licence calls are made without
 * await and wrapped in completed tasks.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using FactoryHostBackEnd.Controllers;
using FactoryHostClient.Wpf.Models;
using GarnoNex.SECSHost;
using GarnoNex.SECSHost.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Back = FactoryHostBackEnd.Models;
using BackItems = FactoryHostBackEnd.Interfaces;

namespace FactoryHostClient.Wpf.Services;

/// <summary>
/// The desktop client's way to the back end: calls the controllers that <see cref="AppServices.Current"/>
/// holds, in process, and hands their results over in the client's DTOs. A value crosses between the
/// back end's models and the client's DTOs through their shared JSON shape (the DTOs are the shapes
/// the back end's API served; <see cref="Helpers.DataTypeConverter"/> turns DataType numbers into names).
/// </summary>
public class SecsBackendService
{
    /// <summary>
    /// The web defaults write camelCase names and read them without regard to case. Null properties
    /// are left out when writing, so a null on the source side leaves the target's initializer
    /// value; for example, a null Label stays an empty string.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private static T Get<T>() where T : notnull => AppServices.Current.GetRequiredService<T>();

    /// <summary>
    /// The value is serialized with its runtime type, so the properties of a derived type are kept,
    /// and that JSON is then read as T. A null input gives default(T), which is null for the DTO
    /// classes, without touching the serializer.
    /// </summary>
    private static T Convert<T>(object? value) =>
        value is null ? default! : JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, value.GetType(), Json), Json)!;

    // The store reports a message that isn't there with an ArgumentException; the client expects null.
    private static async Task<T?> OrNullIfMissing<T>(Func<Task<T>> call) where T : class
    {
        try
        {
            // The await inside the try lets an ArgumentException that faults the task be caught
            // here; returning the task unawaited would let it escape.
            return await call();
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    #region Connections

    /// <summary>Names of the connection records (ConnectionController.GetConnectedDevices).</summary>
    public async Task<List<string>> GetConnectedDeviceNamesAsync() =>
        (await Get<ConnectionController>().GetConnectedDevices()).Select(d => d.Name).ToList();

    public async Task<List<DeviceStatusDto>> GetDevicesAsync() =>
        Convert<List<DeviceStatusDto>>(await Get<ConnectionController>().GetConnectedDevices());

    public async Task<DeviceStatusDto?> GetConnectionAsync(string connectionName)
    {
        var record = await Get<ConnectionController>().GetConnection(connectionName);
        // A missing record gives null. A record whose ConnectionName is null is reported under the
        // name that was asked for.
        return record is null ? null : new DeviceStatusDto
        {
            Name = record.ConnectionName ?? connectionName,
            IPAddress = record.IPAddress,
            Port = record.Port,
            DeviceId = record.DeviceId,
            IsConnected = record.IsActive
        };
    }

    /// <summary>Opens the HSMS link; a refused or failed connect comes back as Success = false with its reason.</summary>
    public async Task<(bool Success, string Message)> ConnectDeviceAsync(ConnectDeviceRequest request)
    {
        try
        {
            // The request reaches the back end parameter by JSON, so each field carries over only
            // where the parameter has a property of the same name.
            var connected = await Get<ConnectionController>().ConnectDevice(Convert<Back.SECSConnectionParameter>(request));
            return (connected, connected
                ? $"Connected to {request.ConnectionName}"
                : $"Failed to connect to {request.ConnectionName}");
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed result carrying the exception's message, including
            // one from resolving the controller or converting the request.
            return (false, ex.Message);
        }
    }

    public Task DisconnectDeviceAsync(string connectionName) =>
        Get<ConnectionController>().DisconnectDevice(connectionName);

    /// <summary>Saves a connection record without connecting; a changed name replaces the record under originalName.</summary>
    public Task SaveConnectionAsync(ConnectDeviceRequest record, string? originalName = null) =>
        Get<ConnectionController>().SaveConnection(Convert<Back.SECSConnectionParameter>(record), originalName);

    public Task DeleteConnectionAsync(string connectionName) => Get<ConnectionController>().DeleteDevice(connectionName);

    #endregion

    #region Messages

    public async Task<List<SecsMessageDto>> GetMessagesAsync() =>
        Convert<List<SecsMessageDto>>(await Get<SecsMessageController>().GetAllSecsMessages());

    /// <summary>
    /// A missing id gives null from OrNullIfMissing, and Convert passes that null straight through.
    /// </summary>
    public async Task<SecsMessageDto?> GetMessageAsync(int id) =>
        Convert<SecsMessageDto?>(await OrNullIfMissing(() => Get<SecsMessageController>().GetSecsMessage(id)));

    public async Task<SecsMessageDto> CreateMessageAsync(SecsMessageDto message) =>
        Convert<SecsMessageDto>(await Get<SecsMessageController>().CreateSecsMessage(Convert<Back.SECSMessageDto>(message)));

    /// <summary>
    /// As in GetMessageAsync, an ArgumentException from the update comes back as null rather than
    /// as an error.
    /// </summary>
    public async Task<SecsMessageDto?> UpdateMessageAsync(int id, SecsMessageDto message) =>
        Convert<SecsMessageDto?>(await OrNullIfMissing(() =>
            Get<SecsMessageController>().UpdateSecsMessage(id, Convert<Back.SECSMessageDto>(message))));

    public Task DeleteMessageAsync(int id) => Get<SecsMessageController>().DeleteSecsMessage(id);

    /// <summary>Saves a message of the template's stream and function with the given body (replies expected for odd functions).</summary>
    public Task<SecsMessageDto> CreateMessageFromTemplateAsync(
        SecsTemplateDto template, List<SecsMessageBodyDto> values, string? name = null) =>
        CreateMessageAsync(new SecsMessageDto
        {
            Name = name ?? template.Name,
            StreamNumber = template.StreamNumber,
            FunctionNumber = template.FunctionNumber,
            ExpectsReply = template.FunctionNumber % 2 == 1,
            Value = values
        });

    /// <summary>Sends a stored message on the named connection and waits for its reply.</summary>
    public async Task<SendMessageResultDto> SendMessageAsync(int id, string connectionName, CancellationToken cancellationToken = default) =>
        Convert<SendMessageResultDto>(await Get<SecsMessageController>().SendMessage(
            id, new Back.SendMessageRequest { DeviceName = connectionName }, cancellationToken));

    #endregion

    #region Templates

    public Task<List<string>> GetTemplateNamesAsync() => Get<SECSMessageTemplateController>().Get();

    /// <summary>
    /// Unlike the message reads, nothing here catches a failed lookup; a null result converts to
    /// null.
    /// </summary>
    public async Task<SecsTemplateDto?> GetTemplateAsync(string name) =>
        Convert<SecsTemplateDto?>(await Get<SECSMessageTemplateController>().Get(name));

    public async Task<List<TemplateInfoDto>> GetTemplatesWithInfoAsync()
    {
        var controller = Get<SECSMessageTemplateController>();
        var result = new List<TemplateInfoDto>();
        // After the names are listed, each name gets its own Get(name) call, so n templates cost n
        // + 1 controller calls. A name whose lookup returns null is skipped, so the result can be
        // shorter than the name list.
        foreach (var name in await controller.Get())
        {
            if (await controller.Get(name) is { } template)
            {
                // Only the name, stream and function are copied; the template body is dropped.
                result.Add(new TemplateInfoDto
                {
                    Name = template.Name,
                    StreamNumber = template.StreamNumber,
                    FunctionNumber = template.FunctionNumber
                });
            }
        }

        return result;
    }

    #endregion

    #region Scripts

    public async Task<List<ScriptDto>> GetScriptsAsync() =>
        Convert<List<ScriptDto>>(await Get<ScriptController>().GetAllScripts());

    public async Task<ScriptDto?> GetScriptAsync(int id) =>
        Convert<ScriptDto?>(await Get<ScriptController>().GetScript(id));

    public async Task<ScriptDto> CreateScriptAsync(CreateScriptDto script) =>
        Convert<ScriptDto>(await Get<ScriptController>().CreateScript(Convert<Back.CreateScriptDto>(script)));

    /// <summary>
    /// Only Name and Description are taken from script, and Id is set from the id argument.
    /// </summary>
    public async Task<ScriptDto> UpdateScriptAsync(int id, CreateScriptDto script) =>
        Convert<ScriptDto>(await Get<ScriptController>().UpdateScript(id,
            new Back.UpdateScriptDto { Id = id, Name = script.Name, Description = script.Description }));

    public Task DeleteScriptAsync(int id) => Get<ScriptController>().DeleteScript(id);

    public Task AddScriptItemAsync(int scriptId, CreateScriptItemDto item) =>
        Get<ScriptController>().AddScriptItem(scriptId, Convert<BackItems.CreateScriptItemDto>(item));

    /// <summary>
    /// Updates reuse the client's create DTO, reshaped into the back end's update DTO by matching
    /// property names.
    /// </summary>
    public Task UpdateScriptItemAsync(int scriptId, int itemId, CreateScriptItemDto item) =>
        Get<ScriptController>().UpdateScriptItem(scriptId, itemId, Convert<BackItems.UpdateScriptItemDto>(item));

    public Task DeleteScriptItemAsync(int scriptId, int itemId) =>
        Get<ScriptController>().DeleteScriptItem(scriptId, itemId);

    public async Task<List<ScriptDto>> GetAvailableChildScriptsAsync(int scriptId) =>
        Convert<List<ScriptDto>>(await Get<ScriptController>().GetAvailableChildScripts(scriptId));

    /// <summary>Starts a controlled run (single-step pauses after each step until ContinueScriptAsync).</summary>
    public Task RunScriptAsync(int id, RunScriptRequest request) =>
        Get<ScriptController>().RunScript(id, Convert<Back.RunScriptRequest>(request));

    public Task ContinueScriptAsync(int id) => Get<ScriptController>().ContinueScriptExecution(id);

    public Task StopScriptAsync(int id) => Get<ScriptController>().StopControlledExecution(id);

    public Task<ScriptsLicenseStatusDto> GetScriptsLicenseStatusAsync() =>
        Task.FromResult(Convert<ScriptsLicenseStatusDto>(Get<ScriptsLicenseController>().GetStatus()));

    /// <summary>
    /// Because this method is not async, an exception from InstallFromFile or from the conversion
    /// is thrown by the call itself, not stored in the returned task.
    /// </summary>
    public Task<ScriptsLicenseStatusDto> InstallScriptsLicenseAsync(string licenseFilePath) =>
        Task.FromResult(Convert<ScriptsLicenseStatusDto>(Get<ScriptsLicenseController>().InstallFromFile(licenseFilePath)));

    #endregion
}
