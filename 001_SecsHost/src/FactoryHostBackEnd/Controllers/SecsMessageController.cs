using FactoryHostBackEnd.Helpers;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using Microsoft.Extensions.Logging;

namespace FactoryHostBackEnd.Controllers
{
    /// <summary>
    /// Controller for managing SECS messages.
    /// </summary>
    public class SecsMessageController
    {
        private readonly ILogger<SecsMessageController> _logger;
        private readonly ISecsMessageService _secsMessageService;
        private readonly ISecService _secsService;

        public SecsMessageController(
            ILogger<SecsMessageController> logger,
            ISecsMessageService secsMessageService,
            ISecService secsService)
        {
            _logger = logger;
            _secsMessageService = secsMessageService;
            _secsService = secsService;
        }

        /// <summary>
        /// Retrieves all SECS messages.
        /// </summary>
        /// <returns>A list of SECS messages.</returns>
        public async Task<List<SECSMessage>> GetAllSecsMessages()
        {
            try
            {
                // Errors are logged and swallowed, so callers cannot tell a failed read from an
                // empty store.
                return (await _secsMessageService.GetSecsMessagesAsync()).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving SECS messages");
                return new List<SECSMessage>();
            }
        }

        /// <summary>
        /// Retrieves a SECS message by its unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the SECS message.</param>
        /// <returns>The SECS message with the specified ID.</returns>
        public async Task<SECSMessageDto> GetSecsMessage(int id)
        {
            SECSMessage message = await _secsMessageService.GetSecsMessageByIdAsync(id);
            var dto = Mapping.ToDto(message);

            // Bodies are converted one by one with BodyToDto. When Value is null or empty,
            // dto.Value keeps whatever ToDto produced.
            if (message.Value != null && message.Value.Any())
            {
                dto.Value = new List<SECSMessageBodyDto>();
                foreach (var body in message.Value)
                    dto.Value.Add(Mapping.BodyToDto(body));
            }

            return dto;
        }

        /// <summary>
        /// Creates a new SECS message.
        /// </summary>
        /// <param name="secsMessageDto">The SECS message to be created, including its stream, function, and body.</param>
        /// <returns>The newly created SECS message.</returns>
        public async Task<SECSMessageDto> CreateSecsMessage(SECSMessageDto secsMessageDto)
        {
            _logger.LogInformation("Creating SECS message: {Name}, Stream: {Stream}, Function: {Function}, Value count: {Count}",
                secsMessageDto.Name, secsMessageDto.StreamNumber, secsMessageDto.FunctionNumber, secsMessageDto.Value?.Count ?? 0);

            var mapped = Mapping.ToEntity(secsMessageDto);
            // Incoming bodies go through CustomMapper rather than Mapping. A null or empty Value
            // leaves mapped.Value as ToEntity set it.
            if (secsMessageDto.Value != null && secsMessageDto.Value.Any())
            {
                mapped.Value = new List<SECSMessageBody>();
                foreach (var body in secsMessageDto.Value)
                {
                    mapped.Value.Add(CustomMapper.MapToSECSMessageBody(body));
                }
            }

            var result = await _secsMessageService.AddSecsMessageAsync(mapped);

            // Map the result back to DTO so the client gets items in the expected format
            var resultDto = Mapping.ToDto(result);
            // Bodies are converted from the stored result returned by AddSecsMessageAsync, not
            // from the incoming request.
            if (result.Value != null && result.Value.Any())
            {
                resultDto.Value = new List<SECSMessageBodyDto>();
                foreach (var body in result.Value)
                    resultDto.Value.Add(Mapping.BodyToDto(body));
            }

            return resultDto;
        }

        /// <summary>
        /// Deletes a specified SECS message by its unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the SECS message to delete.</param>
        public async Task DeleteSecsMessage(int id)
        {
            await _secsMessageService.DeleteSecsMessageAsync(id);
        }

        /// <summary>
        /// Deletes all SECS messages from the store.
        /// </summary>
        public async Task DeleteAllSecsMessages()
        {
            await _secsMessageService.DeleteAllSecsMessagesAsync();
            _logger.LogInformation("All SECS messages deleted from store");
        }

        /// <summary>
        /// Updates an existing SECS message with new stream, function and body information.
        /// </summary>
        /// <param name="id">The unique identifier of the SECS message to update.</param>
        /// <param name="secsMessageDto">The updated SECS message data containing new stream, function, description and body.</param>
        public async Task<SECSMessageDto> UpdateSecsMessage(int id, SECSMessageDto secsMessageDto)
        {
            // The route id takes precedence over any Id in the request body.
            secsMessageDto.Id = id;
            var mapped = Mapping.ToEntity(secsMessageDto);
            if (secsMessageDto.Value != null && secsMessageDto.Value.Any())
            {
                mapped.Value = new List<SECSMessageBody>();
                foreach (var body in secsMessageDto.Value)
                {
                    mapped.Value.Add(CustomMapper.MapToSECSMessageBody(body));
                }
            }
            await _secsMessageService.UpdateSecsMessageAsync(mapped);
            // This returns the mapped input, not a fresh read from the store. Its bodies are not
            // passed through BodyToDto, unlike in GetSecsMessage and CreateSecsMessage.
            return Mapping.ToDto(mapped);
        }

        /// <summary>
        /// Sends a SECS message to the equipment.
        /// </summary>
        /// <param name="id">The unique identifier of the SECS message to send.</param>
        /// <param name="request">Optional request containing the device name.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>The result of the send operation including transaction ID and response.</returns>
        public async Task<object> SendMessage(int id, SendMessageRequest? request = null, CancellationToken cancellationToken = default)
        {
            // Unlike ScriptController.RunScript, a missing device name is replaced by "default"
            // before it reaches the service.
            string deviceName = request?.DeviceName ?? "default";
            var result = await _secsService.SendMessageAsync(deviceName, id, cancellationToken);
            // Both outcomes return a normal object, and a failure is reported only through the
            // message and error fields. responseTime is null when no ResponseTime was recorded.
            if (result.Success)
            {
                return new
                {
                    message = "Message sent successfully",
                    response = result.Response,
                    responseTime = result.ResponseTime?.TotalMilliseconds,
                    messageId = id,
                    deviceName,
                    sentContent = result.SentContent,
                    transactionId = result.TransactionId
                };
            }

            return new
            {
                message = "Failed to send message",
                error = result.ErrorMessage,
                messageId = id,
                deviceName
            };
        }
    }
}
