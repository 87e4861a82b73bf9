/*
 * Exposes SECS message templates held in a JsonDataStore through an async interface. Each call
 * runs synchronously against the store and returns an already-completed task.
 */
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using System.Collections.Generic;

namespace FactoryHostBackEnd.Services;

public class SECSMessageTemplateService : ISECSMessageTemplateService
{
    private readonly JsonDataStore _store;

    public SECSMessageTemplateService(JsonDataStore store)
    {
        _store = store;
    }

    public Task<SECSMessageTemplate?> GetSecsMessageByNameAsync(string name)
    {
        // The explicit nullable type argument matches the interface's nullable result type.
        return Task.FromResult<SECSMessageTemplate?>(_store.GetTemplateByName(name));
    }

    public Task<List<string>> GetSecsMessageTemplateNamesAsync()
    {
        return Task.FromResult(_store.GetTemplateNamesOrdered());
    }
}
