/*
 * Replaces a fixed set of twelve SECS message templates from streams 2, 4, 9 and 16 in the
 * database. First it finds stored templates with those names and deletes them together with their
 * bodies. Then it builds fresh definitions in memory and saves them. Last it links the child
 * bodies to their root body in a second save. Each template's bodies form a flat list ordered by
 * OrderPosition. The body at position 0 is the root, and when it is a LIST it becomes the parent
 * of every body with a higher position. Success returns a message and a count, and any exception
 * becomes a status 500 result rather than propagating.
 */
namespace FactoryHostBackEnd.Controllers;

using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

public partial class SECSMessageTemplateController
{
    /// <summary>
    /// Initialize missing stream 2, 4, 9 and 16 templates for the SECS Template Editor
    /// </summary>
    /// <param name="context">The database context</param>
    public async Task<object> InitializeMissingTemplates(TemplateDbShim context)
    {
        // Each SaveChangesAsync commits on its own, so work saved before an exception stays in the
        // database. For example, if the second save fails, the deletions and new templates persist
        // while the caller still gets a 500 response.
        try
        {
            // First, delete existing missing templates if they exist
            var templateNamesToDelete = new[] { "S2F49", "S2F50", "S4F29", "S4F33", "S9F1", "S9F3", "S9F5", "S9F7", "S9F9", "S9F11", "S16F65", "S16F66" };
            
            // Names are matched exactly against the twelve entries in the array. The Include loads
            // each template's bodies so the loop below can pass them on for deletion.
            var existingTemplates = await context.SECSMessageTemplates
                .Where(t => templateNamesToDelete.Contains(t.Name))
                .Include(t => t.Value)
                .ToListAsync();
            
            // When no stored template matches, the delete step and its save are skipped entirely.
            if (existingTemplates.Any())
            {
                // Remove templates and their bodies
                foreach (var template in existingTemplates)
                {
                    // A template whose Value is null or empty has no bodies to pass on.
                    if (template.Value != null && template.Value.Any())
                    {
                        foreach (var body in template.Value)
                        {
                            // Each body is awaited in turn through DeleteTemplateBodyRecursive,
                            // and all of them are handled before the templates themselves are
                            // removed.
                            await DeleteTemplateBodyRecursive(context, body);
                        }
                    }
                }
                
                // The removal is saved here, before any new template is added, so the old records
                // with these names are gone before the replacements carrying the same names are
                // inserted.
                context.SECSMessageTemplates.RemoveRange(existingTemplates);
                await context.SaveChangesAsync();
            }

            // Now create new template definitions
            var templates = new List<SECSMessageTemplate>();

            // ========== S2F49 - Send Equipment Command ==========
            // Format: L[3] <CommandName, CommandParameters>
            var s2f49CommandParameters = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "CommandParameters"
            };
            // Bodies for S2F49 are a LIST at position 0, an ASCII at position 1 and a LIST at
            // position 2. After linking, positions 1 and 2 both point to the position-0 list.
            templates.Add(new SECSMessageTemplate {
                Name = "S2F49",
                StreamNumber = 2,
                FunctionNumber = 49,
                Value = new List<SECSMessageTemplateBody> {
                    s2f49CommandParameters,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.ASCII,
                        Label = "COMMAND_NAME (Remote command identifier: A)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.LIST,
                        Label = "CommandParameters (List of command parameters: L[m])"
                    }
                }
            });

            // ========== S2F50 - Equipment Command Acknowledge ==========
            // Format: L[2] <AcknowledgeData, [ReturnData]>
            var s2f50AckData = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "AcknowledgeData"
            };
            // The code meanings in the position-1 label are text only; nothing in this method
            // checks or uses them.
            templates.Add(new SECSMessageTemplate {
                Name = "S2F50",
                StreamNumber = 2,
                FunctionNumber = 50,
                Value = new List<SECSMessageTemplateBody> {
                    s2f50AckData,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "command_code (BINARY[1]: 0x00=Success, 0x01=Rejected, 0x02=Invalid, 0x03=ParamError, 0x04=Timeout, 0x05=Interlock)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.LIST,
                        Label = "ReturnData (Optional return data: L[m])"
                    }
                }
            });

            // ========== S4F29 - Transfer Carrier ID List ==========
            // Format: L[2] <CarrierIDList, CARRIER_ID[n]>
            var s4f29CarrierIdList = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "CarrierIDList"
            };
            // After linking, the ASCII CARRIER_ID body at position 1 becomes the only child of the
            // CarrierIDList root.
            templates.Add(new SECSMessageTemplate {
                Name = "S4F29",
                StreamNumber = 4,
                FunctionNumber = 29,
                Value = new List<SECSMessageTemplateBody> {
                    s4f29CarrierIdList,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.ASCII,
                        Label = "CARRIER_ID (Carrier identifier: A)"
                    }
                }
            });

            // ========== S4F33 - Carrier Status Report ==========
            // Format: L[n] <CarrierStatusList[n]>
            var s4f33CarrierStatusList = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "CarrierStatusList"
            };
            // S4F33 has only its root LIST. The linking loop finds the root but has no body above
            // position 0, so it sets no ParentId.
            templates.Add(new SECSMessageTemplate {
                Name = "S4F33",
                StreamNumber = 4,
                FunctionNumber = 33,
                Value = new List<SECSMessageTemplateBody> {
                    s4f33CarrierStatusList
                }
            });

            // ========== S9F1 - Unrecognized Device ID ==========
            // Format: <Device_ID>
            templates.Add(new SECSMessageTemplate {
                Name = "S9F1",
                StreamNumber = 9,
                FunctionNumber = 1,
                Value = new List<SECSMessageTemplateBody> {
                    new SECSMessageTemplateBody {
                        // The only body here is a U2, not a LIST. The linking step therefore finds
                        // no list root for S9F1 and leaves it without a parent link.
                        OrderPosition = 0,
                        DataType = SecsValueType.U2,
                        Label = "device_id (U2: The unrecognized device ID)"
                    }
                }
            });

            // ========== S9F3 - Unrecognized Stream Type ==========
            // Format: L[3] <StreamFunction, stream, function>
            var s9f3StreamFunction = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "StreamFunction"
            };
            // Both BINARY bodies, the stream at position 1 and the function at position 2, are
            // linked to the StreamFunction root.
            templates.Add(new SECSMessageTemplate {
                Name = "S9F3",
                StreamNumber = 9,
                FunctionNumber = 3,
                Value = new List<SECSMessageTemplateBody> {
                    s9f3StreamFunction,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "stream (BINARY[1]: Unrecognized stream number)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.BINARY,
                        Label = "function (BINARY[1]: Function number)"
                    }
                }
            });

            // ========== S9F5 - Unrecognized Function Type ==========
            // Format: L[3] <StreamFunction, stream, function>
            var s9f5StreamFunction = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "StreamFunction"
            };
            // This has the same shape as S9F3: one LIST root with two BINARY children, differing
            // only in the labels.
            templates.Add(new SECSMessageTemplate {
                Name = "S9F5",
                StreamNumber = 9,
                FunctionNumber = 5,
                Value = new List<SECSMessageTemplateBody> {
                    s9f5StreamFunction,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "stream (BINARY[1]: Valid stream number)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.BINARY,
                        Label = "function (BINARY[1]: Unrecognized function)"
                    }
                }
            });

            // ========== S9F7 - Illegal Data ==========
            // Format: L[n] <ErrorData, stream, function, error_code>
            var s9f7ErrorData = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "ErrorData"
            };
            // S9F7 has four bodies. After linking, the stream, function and error_code bodies at
            // positions 1 to 3 all get the ErrorData root's Id as their ParentId.
            templates.Add(new SECSMessageTemplate {
                Name = "S9F7",
                StreamNumber = 9,
                FunctionNumber = 7,
                Value = new List<SECSMessageTemplateBody> {
                    s9f7ErrorData,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "stream (BINARY[1]: Stream of offending message)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.BINARY,
                        Label = "function (BINARY[1]: Function of offending message)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 3,
                        DataType = SecsValueType.BINARY,
                        Label = "error_code (BINARY[1]: 0x01=TypeMismatch, 0x02=OutOfRange, 0x03=MissingField, 0x04=UnexpectedStructure, 0x05=LengthError)"
                    }
                }
            });

            // ========== S9F9 - Transaction Timer Timeout ==========
            // Format: L[3] <StreamFunction, stream, function>
            var s9f9StreamFunction = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "StreamFunction"
            };
            // The StreamFunction root again takes the position-1 and position-2 BINARY bodies as
            // children.
            templates.Add(new SECSMessageTemplate {
                Name = "S9F9",
                StreamNumber = 9,
                FunctionNumber = 9,
                Value = new List<SECSMessageTemplateBody> {
                    s9f9StreamFunction,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "stream (BINARY[1]: Stream of timed-out message)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.BINARY,
                        Label = "function (BINARY[1]: Function of timed-out message)"
                    }
                }
            });

            // ========== S9F11 - Data Too Long ==========
            // Format: L[4] <ErrorData, stream, function, message_length>
            var s9f11ErrorData = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "ErrorData"
            };
            // S9F11 adds a U4 message_length at position 3 next to the two BINARY bodies, and all
            // three are linked to ErrorData.
            templates.Add(new SECSMessageTemplate {
                Name = "S9F11",
                StreamNumber = 9,
                FunctionNumber = 11,
                Value = new List<SECSMessageTemplateBody> {
                    s9f11ErrorData,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "stream (BINARY[1]: Stream of oversized message)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.BINARY,
                        Label = "function (BINARY[1]: Function of oversized message)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 3,
                        DataType = SecsValueType.U4,
                        Label = "message_length (U4: Actual message length in bytes)"
                    }
                }
            });

            // ========== S16F65 - Equipment Control Command ==========
            // Format: L[3] <ControlCommand, CONTROL_COMMAND(A), CommandParameters>
            var s16f65ControlCommand = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "ControlCommand"
            };
            // S16F65 and S16F66 take their stream number from S16Stream instead of a literal like
            // the other templates.
            templates.Add(new SECSMessageTemplate {
                Name = "S16F65",
                StreamNumber = S16Stream,
                FunctionNumber = 65,
                Value = new List<SECSMessageTemplateBody> {
                    s16f65ControlCommand,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.ASCII,
                        Label = "CONTROL_COMMAND (Vendor-specific command: A)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.LIST,
                        Label = "CommandParameters (Command-specific parameters: L[m])"
                    }
                }
            });

            // ========== S16F66 - Command Acknowledgment ==========
            // Format: L[2] <AcknowledgeData, ack_code, [ReturnData]>
            var s16f66AckData = new SECSMessageTemplateBody {
                OrderPosition = 0,
                DataType = SecsValueType.LIST,
                Label = "AcknowledgeData"
            };
            // The last of the twelve templates; the position-1 and position-2 bodies become
            // children of AcknowledgeData.
            templates.Add(new SECSMessageTemplate {
                Name = "S16F66",
                StreamNumber = S16Stream,
                FunctionNumber = 66,
                Value = new List<SECSMessageTemplateBody> {
                    s16f66AckData,
                    new SECSMessageTemplateBody {
                        OrderPosition = 1,
                        DataType = SecsValueType.BINARY,
                        Label = "ack_code (BINARY[1]: 0x00=AcceptedExecuted, 0x01=AcceptedPending, 0x02=RejectedInvalidParams, 0x03=RejectedNotReady, 0x04=RejectedUnsupported, 0xFF=VendorError)"
                    },
                    new SECSMessageTemplateBody {
                        OrderPosition = 2,
                        DataType = SecsValueType.LIST,
                        Label = "ReturnData (Optional return data: L[n])"
                    }
                }
            });

            // Now assign all body records with correct parent relationships
            // First, we need to set the SECSMessageTemplateName for all bodies
            foreach (var template in templates)
            {
                // Bodies are built without SECSMessageTemplateName; this sets each one to its
                // owning template's Name before the first save.
                foreach (var body in template.Value)
                {
                    body.SECSMessageTemplateName = template.Name;
                }
            }

            // Add all templates at once, together with their bodies
            await context.SECSMessageTemplates.AddRangeAsync(templates);
            // This first save inserts every template and body, with every ParentId still unset, so
            // all bodies are stored flat until the next save.
            await context.SaveChangesAsync();

            // After saving, we can set parent-child relationships for child bodies
            // The IDs will be populated after the SaveChangesAsync
            foreach (var template in templates)
            {
                // The root must be both at position 0 and a LIST. For S9F1 the position-0 body is
                // U2, so FirstOrDefault returns null and nothing is linked.
                var listBody = template.Value.FirstOrDefault(b => b.OrderPosition == 0 && b.DataType == SecsValueType.LIST);
                if (listBody != null)
                {
                    // Set ParentId for all children after the list root
                    foreach (var child in template.Value.Where(b => b.OrderPosition > 0))
                    {
                        // Every body above position 0 gets the root's Id. For S9F11, positions 1,
                        // 2 and 3 all receive ErrorData's Id. These changes stay in memory until
                        // the next save writes them.
                        child.ParentId = listBody.Id;
                    }
                }
            }

            // Update the database with the new parent relationships
            await context.SaveChangesAsync();

            // The count comes from the in-memory list and not from the database. With the twelve
            // templates built above, the message reads "Successfully initialized 12 missing
            // templates" and count is 12.
            return Ok(new { message = $"Successfully initialized {templates.Count} missing templates", count = templates.Count });
        }
        catch (Exception ex)
        {
            // Return a descriptive error message
            return StatusCode(500, new { message = "Error initializing missing templates", error = ex.Message, stackTrace = ex.StackTrace });
        }
    }
}
