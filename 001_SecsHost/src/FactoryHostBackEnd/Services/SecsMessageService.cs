/*
 * Adds, reads, updates and deletes stored SECS messages in a shared JsonDataStore, wrapping each
 * synchronous store call in a completed Task. Add, update and delete log after the store call
 * returns. Reads do not log, and a lookup by ID turns a missing message into an exception.
 */
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using Microsoft.Extensions.Logging;

namespace FactoryHostBackEnd.Services;

public class SecsMessageService : ISecsMessageService
{
    private readonly JsonDataStore _store;
    private readonly ILogger<SecsMessageService> _logger;

    public SecsMessageService(JsonDataStore store, ILogger<SecsMessageService> logger)
    {
        _store = store;
        _logger = logger;
    }

    public Task<SECSMessage> AddSecsMessageAsync(SECSMessage message)
    {
        // The store's returned object, not the input, supplies the logged name and ID and is what
        // the caller receives.
        var added = _store.AddMessage(message);
        _logger.LogInformation("Added SECS message: {MessageName} (ID: {MessageId})", added.Name, added.Id);
        return Task.FromResult(added);
    }

    public Task DeleteSecsMessageAsync(int id)
    {
        _store.DeleteMessage(id);
        _logger.LogInformation("Deleted SECS message (ID: {MessageId})", id);
        return Task.CompletedTask;
    }

    public Task DeleteAllSecsMessagesAsync()
    {
        // The count reported by the store is logged as is, so an empty store logs zero.
        var deleted = _store.DeleteAllMessages();
        _logger.LogInformation("Deleted all {Count} SECS messages from store", deleted);
        return Task.CompletedTask;
    }

    public Task<SECSMessage> GetSecsMessageByIdAsync(int id)
    {
        var message = _store.GetMessageById(id);
        // A missing ID becomes an ArgumentException thrown directly from this call instead of a
        // null result; for example, absent id 42 yields "Message with ID 42 not found".
        if (message == null)
        {
            throw new ArgumentException($"Message with ID {id} not found");
        }

        return Task.FromResult(message);
    }

    public Task<List<SECSMessage>> GetSecsMessagesAsync()
    {
        return Task.FromResult(_store.GetMessagesShallow());
    }

    public Task SendSecsMessageAsync(int id)
    {
        // Throws immediately for every id, naming the service method to call instead.
        throw new NotImplementedException("Use ISecService.SendMessageAsync(connectionName, messageId) instead");
    }

    public Task UpdateSecsMessageAsync(SECSMessage message)
    {
        _store.UpdateMessage(message);
        _logger.LogInformation("Updated SECS message: {MessageName} (ID: {MessageId})", message.Name, message.Id);
        return Task.CompletedTask;
    }
}
