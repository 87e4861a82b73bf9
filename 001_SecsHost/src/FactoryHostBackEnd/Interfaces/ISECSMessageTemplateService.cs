/*
 * Read-only contract for listing SECS message template names and fetching one template by name.
 */
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Interfaces;

public interface ISECSMessageTemplateService
{
    Task<List<string>> GetSecsMessageTemplateNamesAsync();
    Task<SECSMessageTemplate> GetSecsMessageByNameAsync(string name);
}
