/*
 * Four roles a chat message can take, implicitly numbered zero through three.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Chat message role
/// </summary>
[Serializable]
public enum MessageRole
{
    System,
    User,
    Assistant,
    Tool
}
