/*
 * Async storage contract for SECS messages identified by integer id, plus sending a stored message
 * by that id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Interfaces;
public interface ISecsMessageService
{
    Task<SECSMessage> AddSecsMessageAsync(SECSMessage message);
    Task<List<SECSMessage>> GetSecsMessagesAsync();
    Task SendSecsMessageAsync(int id);
    Task<SECSMessage?> GetSecsMessageByIdAsync(int id);
    Task UpdateSecsMessageAsync(SECSMessage message);
    Task DeleteSecsMessageAsync(int id);
    Task DeleteAllSecsMessagesAsync();
}
