/*
 * Seeds the template store with fixed SECS message layouts for streams 5, 8 and 10, builds one
 * stream 7 layout through a helper, and exposes template lookups through an injected service. Each
 * initializer loads the templates it is about to replace, including their bodies. It passes every
 * body to DeleteTemplateBodyRecursive, removes the templates and saves. It then builds the new
 * templates, stamps each body with its template's Name, and inserts and saves them. The stream 5
 * and stream 10 initializers follow the insert with a second pass that points child bodies at the
 * root list's generated Id, then save again. Results come back as plain objects through local
 * Ok/BadRequest helpers that pass their argument straight through.
 */
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using static GarnoNex.Secs.Values.SecsValueType;

namespace FactoryHostBackEnd.Controllers
{
    public partial class SECSMessageTemplateController
    {
        /// <summary>
        /// Builds a stream 7 template for the given name and function number from four labelled
        /// fields, in this order: three ASCII items followed by one list item, all handed to
        /// S7ListWithChildren.
        /// </summary>
        private static SECSMessageTemplate S7FormattedPpTemplate(string name, byte function)
        {
            return S7ListWithChildren(name, function, new[]
            {
                ("PPID (Process Program ID: A)", A),
                ("MDLN (Equipment Model Type: A)", A),
                ("SOFTREV (Software Revision: A)", A),
                ("Process Command List (L:c, each L:2 CCODE + L:p PPARM)", L),
            });
        }

        /// <summary>
        /// Replaces every stored template whose StreamNumber equals S8Stream with five new ones.
        /// The same S8Stream value is used for the delete query and for the new rows, so a rerun
        /// removes what the previous run inserted. Returns an object with a message and a count of
        /// 5 on success, or one carrying the error text and full exception string on failure.
        /// </summary>
        public async Task<object> InitializeS8Templates(TemplateDbShim context)
        {
            try
            {
                // The loop below walks template.Value, so the bodies are loaded together with each
                // template here.
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S8Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        // The null and empty check skips templates stored without bodies, such as
                        // the header-only ones this method itself creates.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    // Templates are removed only after all their bodies have gone through
                    // DeleteTemplateBodyRecursive, and this removal is saved on its own before the
                    // new set is built.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                // F0, F1 and F3 carry no body. F2 and F4 each carry a single binary item at
                // OrderPosition 0 with no parent, so no parent-linking pass is needed for stream
                // 8.
                var templates = new List<SECSMessageTemplate>
                {
                    S8HeaderOnly("S8F0", 0),
                    S8HeaderOnly("S8F1", 1),
                    S8SingleField("S8F2", 2, "BPD (Boot Program Data: B, variable length binary)", B),
                    S8HeaderOnly("S8F3", 3),
                    S8SingleField("S8F4", 4, "EPD (Executive Program Data: B, variable length binary)", B)
                };

                // Every body gets its owning template's Name before insert; for header-only
                // templates the list is empty and the inner loop does nothing.
                foreach (var template in templates)
                {
                    foreach (var body in template.Value)
                    {
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                return Ok(new { message = "S8 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                // Appends the inner exception message when there is one, e.g. "outer" with inner
                // "inner" becomes "outer | Inner: inner".
                var message = ex.Message + (ex.InnerException is not null ? " | Inner: " + ex.InnerException.Message : "");
                // BadRequest returns its argument unchanged, so the caller tells failure from
                // success only by the object's content, not by a status code.
                return BadRequest(new { message = "Error initializing S8 templates", error = message, stackTrace = ex.ToString() });
            }
        }

        /// <summary>
        /// Template with an empty body list, used for stream 8 messages that carry only a header.
        /// </summary>
        private static SECSMessageTemplate S8HeaderOnly(string name, byte function)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S8Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// Template with exactly one body at OrderPosition 0 of the given type and label; ParentId
        /// is left unset because there is no root list to hang it on.
        /// </summary>
        private static SECSMessageTemplate S8SingleField(string name, byte function, string label, GarnoNex.Secs.Values.SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S8Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new() { OrderPosition = 0, DataType = dataType, Label = label }
                }
            };
        }

        /// <summary>
        /// Stores the service that both Get overloads delegate to.
        /// </summary>
        public SECSMessageTemplateController(ISECSMessageTemplateService secsMessageTemplateService)
        {
            _secsMessageTemplateService = secsMessageTemplateService;
        }

        /// <summary>
        /// Returns the given value, or an object with success = true when called with null or no
        /// argument.
        /// </summary>
        private static object Ok(object? value = null) => value ?? new { success = true };
        /// <summary>
        /// statusCode is ignored. This helper, BadRequest and NotFound all return their argument as
        /// is, so none of them carries an HTTP status.
        /// </summary>
        private static object StatusCode(int statusCode, object value) => value;
        private static object BadRequest(object value) => value;
        private static object NotFound(object value) => value;

        /// <summary>
        /// Both Get overloads only await the injected service and return its result unchanged.
        /// </summary>
        public async Task<List<string>> Get() => await _secsMessageTemplateService.GetSecsMessageTemplateNamesAsync();

        public async Task<SECSMessageTemplate> Get(string name) => await _secsMessageTemplateService.GetSecsMessageByNameAsync(name);

        /// <summary>
        /// Replaces the stream 5 templates by name rather than by stream number. The twelve names
        /// in the delete list are exactly the twelve templates built below, so a rerun removes the
        /// previous run's rows, while stream 5 templates with other names stay. Bodies are inserted
        /// flat first and linked to their root list in a second pass, which gives three saves when
        /// old rows exist.
        /// </summary>
        public async Task<object> InitializeS5Templates(TemplateDbShim context)
        {
            try
            {
                // Includes S5F3-EnableAll, which shares stream and function with S5F3, so the name
                // is the only thing that selects it for deletion.
                var templateNamesToDelete = new[] { "S5F1", "S5F2", "S5F3", "S5F3-EnableAll", "S5F4", "S5F5", "S5F6", "S5F7", "S5F8", "S5F9", "S5F10", "S5F11" };

                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => templateNamesToDelete.Contains(t.Name))
                    .Include(t => t.Value)
                    .ToListAsync();

                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                var templates = new List<SECSMessageTemplate>();

                // S5F1: Alarm Report Send
                var s5f1Root = new SECSMessageTemplateBody { OrderPosition = 0, DataType = L, Label = "ALCD_ALID_ALTX_List" };
                // Root list plus three siblings, all created with ParentId null. The root has no
                // Id until the first save, so the children are attached to it in the pass after
                // the insert.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F1",
                    StreamNumber = 5,
                    FunctionNumber = 1,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s5f1Root,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = B, Label = "ALCD (Alarm Code: B:1, 0x80=Set, 0x00=Cleared)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = U4, Label = "ALID (Alarm ID)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 3, DataType = A, Label = "ALTX (Alarm Text: A:120, empty string if not provided)", ParentId = null }
                    }
                });

                // S5F2: Alarm Report Acknowledge
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F2",
                    StreamNumber = 5,
                    FunctionNumber = 2,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = B, Label = "ACKC5 (B:1 format, 0=Accepted, 1=Error)" }
                    }
                });

                // S5F3: Enable/Disable Alarm with ALIDVECTOR
                var s5f3Root = new SECSMessageTemplateBody { OrderPosition = 0, DataType = L, Label = "ALED_ALIDVECTOR_List" };
                // Held in a local like the root, though the parenting pass finds it again by
                // OrderPosition 2 and type L rather than through this variable. It gains the root
                // as parent but has no children of its own in the template.
                var s5f3Aliivector = new SECSMessageTemplateBody { OrderPosition = 2, DataType = L, Label = "ALIDVECTOR (List of Alarm IDs - ALIDs added when creating message, L:0 for all)", ParentId = null };
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F3",
                    StreamNumber = 5,
                    FunctionNumber = 3,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s5f3Root,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = B, Label = "ALED (B:1, 0x80=Enable, 0x00=Disable)", ParentId = null },
                        s5f3Aliivector
                    }
                });

                // S5F3-EnableAll: Enable/Disable All Alarms
                var s5f3EnableAllRoot = new SECSMessageTemplateBody { OrderPosition = 0, DataType = L, Label = "ALED_ALIDVECTOR_List" };
                // Same stream, function and layout as S5F3, differing only in name and labels.
                // Because its name is not "S5F3", it is linked through the generic branch of the
                // parenting pass.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F3-EnableAll",
                    StreamNumber = 5,
                    FunctionNumber = 3,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s5f3EnableAllRoot,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = B, Label = "ALED (B:1, 0x80=Enable all)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = L, Label = "ALIDVECTOR (L:0 = empty list for all alarms)", ParentId = null }
                    }
                });

                // S5F4: Enable/Disable Alarm Acknowledge
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F4",
                    StreamNumber = 5,
                    FunctionNumber = 4,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = B, Label = "ACKC5 (B:1 format, 0=Accepted, 1=Error/Rejected)" }
                    }
                });

                // S5F5: List Alarms Request
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F5",
                    StreamNumber = 5,
                    FunctionNumber = 5,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = L, Label = "ALIDVECTOR (U4 list, empty for all alarms)" }
                    }
                });

                // S5F6: List Alarm Data
                var s5f6Root = new SECSMessageTemplateBody { OrderPosition = 0, DataType = L, Label = "Alarm_List" };
                // Only the root list is stored. The parenting pass finds the root but no body with
                // OrderPosition above 0, so no link is made.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F6",
                    StreamNumber = 5,
                    FunctionNumber = 6,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s5f6Root
                    }
                });

                // S5F7: List Enabled Alarm Request
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F7",
                    StreamNumber = 5,
                    FunctionNumber = 7,
                    Value = new List<SECSMessageTemplateBody>()
                });

                // S5F8: List Enabled Alarm Data
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F8",
                    StreamNumber = 5,
                    FunctionNumber = 8,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = L, Label = "ALIDVECTOR (List of enabled Alarm IDs - ALIDs added when creating message)" }
                    }
                });

                // S5F9: Unrecognized Device ID
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F9",
                    StreamNumber = 5,
                    FunctionNumber = 9,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = L, Label = "Exception Data List" }
                    }
                });

                // S5F10: Alarm Filter Reset
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F10",
                    StreamNumber = 5,
                    FunctionNumber = 10,
                    Value = new List<SECSMessageTemplateBody>()
                });

                // S5F11: Alarm Filter Reset Acknowledge
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S5F11",
                    StreamNumber = 5,
                    FunctionNumber = 11,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = B, Label = "ACKC5 (B:1, 0=Accepted, 1=Error)" }
                    }
                });

                // Stamps each body with its owning template's Name; S5F7 and S5F10 have empty
                // lists and are passed over.
                foreach (var template in templates)
                {
                    foreach (var body in template.Value)
                    {
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                // This first save inserts all rows so each body receives its Id; the ParentId
                // links below read list.Id and can only be set after it.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // The root is the body at OrderPosition 0 with type L. S5F2, S5F4 and S5F11 start
                // with a binary item and S5F7 and S5F10 have no bodies, so FirstOrDefault returns
                // null and they are skipped.
                foreach (var template in templates)
                {
                    var list = template.Value.FirstOrDefault(b => b.OrderPosition == 0 && b.DataType == L);
                    if (list != null)
                    {
                        // Handle S5F3 specifically with nested ALIDVECTOR
                        if (template.Name == "S5F3")
                        {
                            // ALED is matched by position alone, ALIDVECTOR by position 2 and list
                            // type; each is linked only if found, so a missing body is left with
                            // no parent rather than failing.
                            var aledBody = template.Value.FirstOrDefault(b => b.OrderPosition == 1);
                            var aliivectorBody = template.Value.FirstOrDefault(b => b.OrderPosition == 2 && b.DataType == L);
                            
                            if (aledBody != null)
                            {
                                aledBody.ParentId = list.Id;
                            }
                            if (aliivectorBody != null)
                            {
                                aliivectorBody.ParentId = list.Id;
                            }
                        }
                        // Handle S5F1 and other templates with flat structure
                        else
                        {
                            // Both branches run the same loop: every body past position 0 gets the
                            // root's Id. For example, if the S5F1 root was saved with Id 41, ALCD,
                            // ALID and ALTX all get ParentId 41. For single-list templates such as
                            // S5F5, S5F8 or S5F9 the filter yields nothing.
                            if (template.Name == "S5F1")
                            {
                                foreach (var body in template.Value.Where(b => b.OrderPosition > 0))
                                {
                                    body.ParentId = list.Id;
                                }
                            }
                            else
                            {
                                foreach (var body in template.Value.Where(b => b.OrderPosition > 0))
                                {
                                    body.ParentId = list.Id;
                                }
                            }
                        }
                    }
                }

                // Persists the ParentId changes made in the pass above; without it the children
                // stay stored with no parent.
                await context.SaveChangesAsync();

                // count is 12 here, one per template built above, including S5F3-EnableAll.
                return Ok(new { message = "S5 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                var message = ex.Message + (ex.InnerException is not null ? " | Inner: " + ex.InnerException.Message : "");
                return BadRequest(new { message = "Error initializing S5 templates", error = message, stackTrace = ex.ToString() });
            }
        }

        /// <summary>
        /// Replaces stream 10 templates with function 3 or 4 whatever their names, then inserts
        /// S10F3 and S10F4 with the same insert-then-link sequence used for stream 5. Since both
        /// new templates match the delete filter, a rerun replaces them.
        /// </summary>
        public async Task<object> InitializeS10Templates(TemplateDbShim context)
        {
            try
            {
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == 10 && (t.FunctionNumber == 3 || t.FunctionNumber == 4))
                    .Include(t => t.Value)
                    .ToListAsync();

                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                var templates = new List<SECSMessageTemplate>();

                // S10F3: Terminal Display Single
                var s10f3TidTextList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = L, Label = "TID_TEXT_List" };
                // Root list with TID and TEXT as siblings, ParentId null until the linking pass
                // sets both to the root's saved Id.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S10F3",
                    StreamNumber = 10,
                    FunctionNumber = 3,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s10f3TidTextList,
                        new() { OrderPosition = 1, DataType = B, Label = "TID (Terminal ID: B:1, 0-255)", ParentId = null },
                        new() { OrderPosition = 2, DataType = A, Label = "TEXT (Message text: A, variable length)", ParentId = null }
                    }
                });

                // S10F4: Terminal Display Single Acknowledge
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S10F4",
                    StreamNumber = 10,
                    FunctionNumber = 4,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new() { OrderPosition = 0, DataType = B, Label = "ACKC10 (B:1 format, 0=Accepted, 1=Not displayed, 2=Terminal N/A)" }
                    }
                });

                foreach (var template in templates)
                {
                    foreach (var body in template.Value)
                    {
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                // The first save assigns Ids; the root's Id is needed before TID and TEXT can be
                // linked below.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // Only S10F3 has a list at OrderPosition 0. S10F4's single body is binary, so it
                // gets no parent and is skipped.
                foreach (var template in templates)
                {
                    var list = template.Value.FirstOrDefault(b => b.OrderPosition == 0 && b.DataType == L);
                    if (list != null)
                    {
                        foreach (var body in template.Value.Where(b => b.OrderPosition > 0))
                        {
                            body.ParentId = list.Id;
                        }
                    }
                }

                // Saves the ParentId values set in the loop above.
                await context.SaveChangesAsync();

                return Ok(new { message = "S10 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                // Unlike the S5 and S8 initializers, the error object carries only the top-level
                // exception message, with no inner message or stack trace.
                return BadRequest(new { message = "Error initializing S10 templates", error = ex.Message });
            }
        }
    }
}
