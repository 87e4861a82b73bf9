/*
 * Converts between persistence models and API DTOs for SECS messages, message bodies and scripts.
 * Message header conversions copy the identity and stream/function fields and set Value to null in
 * both directions. Body conversion delegates the value to CustomMapper.MapBodyValue. The script
 * conversions are extension methods that nest: a script maps each of its items through the
 * ScriptItem overload.
 */
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Helpers
{
    /// <summary>
    /// StreamFunction prefers the linked message over the template, so a message with stream 1 and
    /// function 13 gives "S1F13". It is null when neither navigation property is loaded. A script
    /// whose Items is null maps to an empty item list, and the collection overload builds its list
    /// eagerly.
    /// </summary>
    public static class Mapping
    {
        // Model -> DTO
        public static SECSMessageDto ToDto(SECSMessage m) => new SECSMessageDto
        {
            Id = m.Id,
            Name = m.Name,
            StreamNumber = m.StreamNumber,
            FunctionNumber = m.FunctionNumber,
            ExpectsReply = m.ExpectsReply,
            Value = null
        };
        // DTO -> Model
        public static SECSMessage ToEntity(SECSMessageDto d) => new SECSMessage
        {
            Id = d.Id,
            Name = d.Name,
            StreamNumber = d.StreamNumber,
            FunctionNumber = d.FunctionNumber,
            ExpectsReply = d.ExpectsReply,
            Value = null
        };
        // Convert Model -> DTO
        public static SECSMessageBodyDto BodyToDto(SECSMessageBody b) =>
            new SECSMessageBodyDto
            {
                Label = b.Label,
                OrderPosition = b.OrderPosition,
                DataType = b.DataType,
                Value = CustomMapper.MapBodyValue(b)
            };

        // Convert ScriptItem -> ScriptItemDto
        public static ScriptItemDto ToDto(this ScriptItem i) =>
            new ScriptItemDto
            {
                Id = i.Id,
                OrderPosition = i.OrderPosition,
                Type = i.Type,
                MessageId = i.MessageId,
                TemplateName = i.TemplateName,
                ChildScriptId = i.ChildScriptId,
                DelayMs = i.DelayMs,
                MessageName = i.Message?.Name,
                TemplateDisplayName = i.Template?.Name,
                ChildScriptName = i.ChildScript?.Name,
                StreamFunction = i.Message != null ? $"S{i.Message.StreamNumber}F{i.Message.FunctionNumber}"
                               : i.Template != null ? $"S{i.Template.StreamNumber}F{i.Template.FunctionNumber}"
                               : null
            };

        // Convert Script -> ScriptDto
        public static ScriptDto ToDto(this Script s) =>
            new ScriptDto
            {
                Id = s.Id,
                Name = s.Name,
                Description = s.Description,
                CreatedAt = s.CreatedAt,
                UpdatedAt = s.UpdatedAt,
                Items = (s.Items ?? new List<ScriptItem>()).Select(ToDto).ToList()
            };

        // Convert IEnumerable<Script> -> IEnumerable<ScriptDto>
        public static IEnumerable<ScriptDto> ToDto(this IEnumerable<Script> scripts) =>
            scripts.Select(ToDto).ToList();
    }
}
