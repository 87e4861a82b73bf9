/*
 * Rebuilds the stored message templates for SECS streams 18 and 19 by deleting every template
 * already saved under that stream and then inserting a fixed set of new ones.
 * InitializeS18Templates and InitializeS19Templates run the same sequence: query and remove
 * existing rows, build templates through stream-specific helper factories, stamp each body with
 * its template name, and save. After that first save, WireListParentIds runs and a second save
 * follows. The helpers produce four body shapes: no bodies, one typed field, one list field, or a
 * root list followed by flat typed children. Failures are caught and returned as a BadRequest
 * payload rather than thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Controllers
{
    /// <summary>
    /// SECSMessageTemplateController - Seeds S18 and S19 SECSMessageTemplate
    /// rows into SECSMessageTemplates.
    ///
    /// S18 = Remote Commands.
    /// S19 = PDE (Process Data Exchange) Services - F0..F20.
    /// </summary>
    public partial class SECSMessageTemplateController
    {
        /// <summary>
        /// Returns Ok with the number of templates seeded, which is 17 for S18 (functions 0 through
        /// 16), or BadRequest if any step throws. Calling it again replaces the S18 rows instead of
        /// duplicating them, because the delete phase runs first.
        /// </summary>
        public async Task<object> InitializeS18Templates(TemplateDbShim context)
        {
            try
            {
                // Include asks the query to also load each template's Value bodies, which the
                // deletion loop below walks; the Where limits the reset to stream 18 only.
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S18Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        // Header-only templates have an empty Value list, so this check skips them
                        // and only templates that own bodies reach DeleteTemplateBodyRecursive.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                // Bodies are handed over one at a time and each call is awaited
                                // before the next, so deletions never run concurrently on the same
                                // context.
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    // Template rows are queued for removal only after all their bodies have been
                    // passed to DeleteTemplateBodyRecursive.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // The delete phase is saved by its own call before any new template is built
                    // or added, so an exception later in the method returns BadRequest after the
                    // old S18 rows have already been saved as removed.
                    await context.SaveChangesAsync();
                }

                // Each entry chooses a body shape by helper: S18F0 has no body, S18F1 is a single
                // list field, S18F9 and S18F15 are single ASCII fields, and every other function
                // is a root list with 2 to 5 typed children.
                var templates = new List<SECSMessageTemplate>
                {
                    S18HeaderOnly("S18F0", 0),
                    S18ComplexList("S18F1", 1, "Read Attribute Request (L:2n subsystem list + L:n ATTRID list)"),
                    S18ListWithChildren("S18F2", 2,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("ATTRDATA List (L:n attribute data items)", SecsValueType.L)),
                    S18ListWithChildren("S18F3", 3,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("Attribute List (L:n ATTRID/ATTRDATA pairs)", SecsValueType.L)),
                    S18ListWithChildren("S18F4", 4,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("STATUSLIST (Status list: L)", SecsValueType.L)),
                    S18ListWithChildren("S18F5", 5,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("DATASEG (Data segment: U4)", SecsValueType.U4),
                        ("DATALENGTH (Data length: U4)", SecsValueType.U4)),
                    S18ListWithChildren("S18F6", 6,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("DATA (Read data: B)", SecsValueType.B),
                        ("STATUSLIST (Status list: L)", SecsValueType.L)),
                    S18ListWithChildren("S18F7", 7,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("DATASEG (Data segment: U4)", SecsValueType.U4),
                        ("DATALENGTH (Data length: U4)", SecsValueType.U4),
                        ("DATA (Write data: B)", SecsValueType.B)),
                    S18ListWithChildren("S18F8", 8,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("STATUSLIST (Status list: L)", SecsValueType.L)),
                    S18SingleField("S18F9", 9, "TARGETID (Target subsystem ID: A)", SecsValueType.A),
                    S18ListWithChildren("S18F10", 10,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("MID (Material ID: A)", SecsValueType.A),
                        ("STATUSLIST (Status list: L)", SecsValueType.L)),
                    S18ListWithChildren("S18F11", 11,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("MID (Material ID: A)", SecsValueType.A)),
                    S18ListWithChildren("S18F12", 12,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("STATUSLIST (Status list: L)", SecsValueType.L)),
                    S18ListWithChildren("S18F13", 13,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSCMD (Subsystem command: A)", SecsValueType.A),
                        ("CPVAL List (L:n command parameter values)", SecsValueType.L)),
                    S18ListWithChildren("S18F14", 14,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("STATUSLIST (Status list: L)", SecsValueType.L)),
                    S18SingleField("S18F15", 15, "TARGETID (Target subsystem ID: A)", SecsValueType.A),
                    S18ListWithChildren("S18F16", 16,
                        ("TARGETID (Target subsystem ID: A)", SecsValueType.A),
                        ("SSACK (Subsystem acknowledge: B:1)", SecsValueType.B),
                        ("MID (Material ID: A)", SecsValueType.A),
                        ("STATUSLIST (Status list: L)", SecsValueType.L),
                        ("CONDITIONLIST (2D code condition list: L)", SecsValueType.L))
                };

                // Stamp SECSMessageTemplateName on each body.
                foreach (var t in templates)
                    foreach (var b in t.Value)
                        b.SECSMessageTemplateName = t.Name;

                // All templates and their bodies are added together; the first save gives each
                // body the Id that the parent-wiring pass below depends on.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // Second pass: resolve parent links for List nodes now that
                // every body has its DB-assigned Id.
                WireListParentIds(templates);
                // This second save stores whatever WireListParentIds changed on the
                // already-tracked bodies; without it those changes would stay in memory only.
                await context.SaveChangesAsync();

                // TemplateCount is the size of the list built above, not the number of rows
                // affected in the database.
                return Ok(new
                {
                    Message = "S18 templates initialized successfully",
                    TemplateCount = templates.Count
                });
            }
            catch (System.Exception ex)
            {
                // Details combines the outer message with only the first inner exception, e.g.
                // "outer text | Inner: inner text"; deeper inner exceptions appear only in the
                // StackTrace field via ex.ToString().
                var inner = ex.Message;
                if (ex.InnerException != null)
                    inner += " | Inner: " + ex.InnerException.Message;

                return BadRequest(new { Error = "Error initializing S18 templates", Details = inner, StackTrace = ex.ToString() });
            }
        }

        /// <summary>
        /// Builds a template with an empty, non-null body list, so the name-stamping loop and later
        /// deletion checks can iterate it without a null check.
        /// </summary>
        private static SECSMessageTemplate S18HeaderOnly(string name, byte function)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S18Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// Produces exactly one body at OrderPosition 0 whose type comes from the caller, e.g.
        /// S18F9 gives a single A-typed TARGETID field.
        /// </summary>
        private static SECSMessageTemplate S18SingleField(string name, byte function, string label, SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S18Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new() { OrderPosition = 0, DataType = dataType, Label = label }
                }
            };
        }

        /// <summary>
        /// Same shape as S18SingleField but with the type fixed to L, so the whole message is
        /// described by one list node and its label text alone.
        /// </summary>
        private static SECSMessageTemplate S18ComplexList(string name, byte function, string label)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S18Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new() { OrderPosition = 0, DataType = SecsValueType.L, Label = label }
                }
            };
        }

        /// <summary>
        /// Returns a flat body list rather than nested objects: the root L node comes first and
        /// each child follows it in the same list, with its hierarchy resolved later by
        /// WireListParentIds.
        /// </summary>
        private static SECSMessageTemplate S18ListWithChildren(string name, byte function, params (string Label, SecsValueType Type)[] children)
        {
            var rootList = new SECSMessageTemplateBody
            {
                OrderPosition = 0,
                DataType = SecsValueType.L,
                Label = $"{name}_RootList"
            };

            // The root is labelled from the template name, e.g. "S18F2_RootList", and always sits
            // at OrderPosition 0.
            var body = new List<SECSMessageTemplateBody> { rootList };
            // Children take positions 1..n in argument order; for S18F2 that gives TARGETID at 1,
            // SSACK at 2 and the ATTRDATA list at 3, so four bodies in total.
            for (int i = 0; i < children.Length; i++)
            {
                body.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].Type,
                    Label = children[i].Label
                });
            }

            // With an empty children array the result still holds the root list node alone, unlike
            // S18HeaderOnly, which holds none.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S18Stream,
                FunctionNumber = function,
                Value = body
            };
        }

        /// <summary>
        /// Seeds all S19 (PDE) message templates F0..F20.
        /// </summary>
        public async Task<object> InitializeS19Templates(TemplateDbShim context)
        {
            try
            {
                // Same reset as the S18 path but filtered on S19Stream, so rows from other streams
                // are left untouched.
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S19Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // When nothing is stored yet, the delete phase and its save are skipped and
                // seeding starts straight away.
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
                    // As in the S18 path, the removals are saved here before the new templates are
                    // added, so a failure further on leaves stream 19 without its old rows.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                // Builds 21 templates, F0 through F20: F0, F12 and F14 are header-only; F9 and F10
                // are root lists with children; F11, F19 and F20 are single fields; and the
                // remaining functions are single list nodes whose label describes the nested
                // structure.
                var templates = new List<SECSMessageTemplate>
                {
                    S19HeaderOnly("S19F0", 0),

                    S19ComplexList("S19F1", 1,
                        "Get PDE Directory (filter list + return-attribute list)"),

                    S19ComplexList("S19F2", 2,
                        "PDE Directory Data (DIRRSPSTAT STATUSTXT + PDE UID/attribute list)"),

                    S19ComplexList("S19F3", 3,
                        "Delete PDE (L:n UID list)"),

                    S19ComplexList("S19F4", 4,
                        "Delete PDE Ack (L:n UID/DELRSPSTAT/STATUSTXT triplets)"),

                    S19ComplexList("S19F5", 5,
                        "Get PDE Header (L:n UID list)"),

                    S19ComplexList("S19F6", 6,
                        "PDE Header Data (TCID + L:n UID/GETRSPSTAT/STATUSTXT triplets)"),

                    S19ComplexList("S19F7", 7,
                        "Get PDE (L:n UID list)"),

                    S19ComplexList("S19F8", 8,
                        "PDE Data (TCID + L:n UID/GETRSPSTAT/STATUSTXT triplets)"),

                    S19ListWithChildren("S19F9", 9,
                        ("TCID (Transfer container ID: A)", SecsValueType.A),
                        ("TRANSFERSIZE (Transfer size: U4)", SecsValueType.U4)),

                    S19ListWithChildren("S19F10", 10,
                        ("TCID (Transfer container ID: A)", SecsValueType.A),
                        ("RTSRSPSTAT (Request-to-send response status: U1)", SecsValueType.U1),
                        ("STATUSTXT (Status text: A)", SecsValueType.A)),

                    S19SingleField("S19F11", 11, "TCID (Transfer container ID: A)", SecsValueType.A),

                    S19HeaderOnly("S19F12", 12),

                    S19ComplexList("S19F13", 13,
                        "TransferContainer Report (TCID SENDRESULT + PDE UID/SENDRSPSTAT/VERIFYRSPSTAT/STATUSTXT list)"),

                    S19HeaderOnly("S19F14", 14),

                    S19ComplexList("S19F15", 15,
                        "Resolve PDE Request (TARGETPDE + L:n PDEREF/RESOLUTION pairs)"),

                    S19ComplexList("S19F16", 16,
                        "Resolve PDE Data (resolved PDEREF list + UID/RESPDESTAT/STATUSTXT list)"),

                    S19ComplexList("S19F17", 17,
                        "Verify PDE (TARGETPDE + PDEREF list + VERIFYTYPE + VERIFYDEPTH)"),

                    S19ComplexList("S19F18", 18,
                        "Verify PDE Data (VERIFYSUCCESS + UID/VERIFYRSPSTAT/STATUSTXT list)"),

                    S19SingleField("S19F19", 19, "DATALENGTH (Multi-block data length: U4)", SecsValueType.U4),

                    S19SingleField("S19F20", 20, "GRANT (Multi-block grant code: B:1)", SecsValueType.B),
                };

                // Stamp SECSMessageTemplateName on each body.
                foreach (var t in templates)
                    foreach (var b in t.Value)
                        b.SECSMessageTemplateName = t.Name;

                // Adding all S19 templates in one call and saving once gives every body its Id
                // before parent wiring runs.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // Second pass: resolve parent links for List nodes now that
                // every body has its DB-assigned Id.
                WireListParentIds(templates);
                // Stores the changes made by WireListParentIds; the reply below is built only
                // after this save completes.
                await context.SaveChangesAsync();

                // TemplateCount is 21 on success, one template for each function from 0 through
                // 20.
                return Ok(new
                {
                    Message = "S19 templates initialized successfully",
                    TemplateCount = templates.Count
                });
            }
            catch (System.Exception ex)
            {
                // Formats the error exactly like the S18 path, so callers can handle both
                // responses the same way.
                var inner = ex.Message;
                if (ex.InnerException != null)
                    inner += " | Inner: " + ex.InnerException.Message;

                return BadRequest(new { Error = "Error initializing S19 templates", Details = inner, StackTrace = ex.ToString() });
            }
        }

        /// <summary>
        /// Differs from S18HeaderOnly only in the stream number assigned, and likewise leaves Value
        /// empty but not null.
        /// </summary>
        private static SECSMessageTemplate S19HeaderOnly(string name, byte function)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S19Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// One body at OrderPosition 0 with the caller's type; S19F20, for example, becomes a
        /// single B-typed GRANT field.
        /// </summary>
        private static SECSMessageTemplate S19SingleField(string name, byte function, string label, SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S19Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new() { OrderPosition = 0, DataType = dataType, Label = label }
                }
            };
        }

        /// <summary>
        /// Fixes the single body's type to L; most S19 functions use this because their nested
        /// lists are described only in the label.
        /// </summary>
        private static SECSMessageTemplate S19ComplexList(string name, byte function, string label)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S19Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new() { OrderPosition = 0, DataType = SecsValueType.L, Label = label }
                }
            };
        }

        /// <summary>
        /// Mirrors S18ListWithChildren for stream 19: the root L node comes first and the children
        /// follow flat in the same list.
        /// </summary>
        private static SECSMessageTemplate S19ListWithChildren(string name, byte function, params (string Label, SecsValueType Type)[] children)
        {
            var rootList = new SECSMessageTemplateBody
            {
                OrderPosition = 0,
                DataType = SecsValueType.L,
                Label = $"{name}_RootList"
            };

            // For S19F10 the list ends up as the root at 0, TCID at 1, RTSRSPSTAT at 2 and
            // STATUSTXT at 3, four bodies in all.
            var body = new List<SECSMessageTemplateBody> { rootList };
            for (int i = 0; i < children.Length; i++)
            {
                body.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].Type,
                    Label = children[i].Label
                });
            }

            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S19Stream,
                FunctionNumber = function,
                Value = body
            };
        }
    }
}
