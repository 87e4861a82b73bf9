/*
 * Rebuilds the stored message templates for SECS-II streams 6 and 7, one template per function
 * number, each with an ordered list of typed, labeled body items. Each public initializer works in
 * the same order. It loads the existing templates for its stream with their bodies and passes each
 * body to DeleteTemplateBodyRecursive. It then removes and saves those templates, builds a fresh
 * list through small static factory helpers, and stamps every body with its template's name.
 * Finally it adds and saves the list, calls WireListParentIds on it and saves again. The helpers
 * give four body shapes: none, one field at position 0, an L root at 0 followed by children at
 * 1..n, or one L item described only by its label. Outcomes come back as Ok with a template count
 * or BadRequest with error details, never as a thrown exception.
 */
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FactoryHostBackEnd.Controllers
{
    public partial class SECSMessageTemplateController
    {

        /// <summary>
        /// Rebuilds every stream 6 template from scratch and reports the outcome as an action
        /// result. The caller supplies the context, and both the removal of old rows and the
        /// insertion of new ones go through it. Running it twice leaves the same set, since the
        /// first step clears whatever rows already carry the S6 stream number.
        /// </summary>
        public async Task<object> InitializeS6Templates(TemplateDbShim context)
        {
            // Any exception from the query, the deletes or any of the three saves lands in the
            // catch below, so the method returns a BadRequest value instead of propagating.
            try
            {
                // Delete existing S6 templates first
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S6Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // When no stream 6 rows exist, the delete phase and its save are skipped entirely
                // and seeding starts straight away.
                if (existingTemplates.Any())
                {
                    // Bodies are handled before their parent template is removed. Each body of
                    // every template found is passed to DeleteTemplateBodyRecursive one at a time,
                    // awaited in sequence on the same context.
                    foreach (var templateToDelete in existingTemplates)
                    {
                        // Value is checked for null as well as for emptiness, so a template loaded
                        // without bodies, or with an empty list such as a header-only one, goes
                        // straight to RemoveRange.
                        if (templateToDelete.Value != null && templateToDelete.Value.Any())
                        {
                            foreach (var body in templateToDelete.Value)
                            {
                                // Only the top-level bodies in Value are passed here; anything
                                // below them is left to the recursive helper.
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }

                    // Removal is only marked here; nothing reaches the store until the save on the
                    // next line.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // This save commits the removal on its own, before any new template is
                    // created, so the new rows with the same names are written by a separate,
                    // later save.
                    await context.SaveChangesAsync();
                }

                // Initialize all SECS II Stream 6 templates
                var templates = new List<SECSMessageTemplate>
                {
                    // === S6F0: Abort Transaction ===
                    S6HeaderOnly("S6F0", 0),

                    // === S6F1: Trace Data Send (Event message) ===
                    S6ListWithChildren("S6F1", 1,
                        ("TRID (Trace Request ID: U4)", SecsValueType.U4),
                        ("SMPLN (Sample Number: U4)", SecsValueType.U4),
                        ("STIME (Sample Time: A)", SecsValueType.A),
                        ("SV List (L:n of status variable values)", SecsValueType.L)),

                    // === S6F2: Trace Data Acknowledge ===
                    S6Ackc6("S6F2", 2),

                    // === S6F3: Single Variable Data Send (V.B) ===
                    S6ListWithChildren("S6F3", 3,
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("CEID (Collection Event ID: U4)", SecsValueType.U4),
                        ("Report Data List (L:n, each L:2 DSID + L:m DVNAME/DVAL pairs)", SecsValueType.L)),

                    // === S6F4: Single Variable Data Accept ===
                    S6Ackc6("S6F4", 4),

                    // === S6F5: Formatted Variable Data Request ===
                    S6ListWithChildren("S6F5", 5,
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("DATALENGTH (Total bytes: U4)", SecsValueType.U4)),

                    // === S6F6: Formatted Variable Data Grant ===
                    S6SingleField("S6F6", 6, "GRANT6 (Grant Code: B:1)", SecsValueType.B),

                    // === S6F7: Abort Formatted Variable Data Transfer ===
                    S6SingleField("S6F7", 7, "DATAID (Data identifier: U4)", SecsValueType.U4),

                    // === S6F8: Formatted Variable Data Send ===
                    new SECSMessageTemplate
                    {
                        Name = "S6F8", StreamNumber = S6Stream, FunctionNumber = 8,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "Data Transfer Data (same structure as S6F3: DATAID CEID + report data lists)" }
                        }
                    },

                    // === S6F9: Formatted Variable Data Accept ===
                    S6ListWithChildren("S6F9", 9,
                        ("PFCD (Process Function Code: U4)", SecsValueType.U4),
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("CEID (Collection Event ID: U4)", SecsValueType.U4),
                        ("Formatted Data List (L:n, each L:2 DSID + L:m DVAL)", SecsValueType.L)),

                    // === S6F10: Formatted Variable Data Resend (Request resend) ===
                    S6Ackc6("S6F10", 10),

                    // === S6F11: Event Report Send ===
                    S6ListWithChildren("S6F11", 11,
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("CEID (Collection Event ID: U4)", SecsValueType.U4),
                        ("Report List (L:a, each L:2 RPTID + L:b variable values V)", SecsValueType.L)),

                    // === S6F12: Event Report Acknowledge ===
                    S6Ackc6("S6F12", 12),

                    // === S6F13: Annotated Event Report Send ===
                    S6ListWithChildren("S6F13", 13,
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("CEID (Collection Event ID: U4)", SecsValueType.U4),
                        ("Annotated Report List (L:a, each L:2 RPTID + L:b L:2 VID V pairs)", SecsValueType.L)),

                    // === S6F14: Annotated Event Report Acknowledge ===
                    S6Ackc6("S6F14", 14),

                    // === S6F15: Event Report Request ===
                    S6SingleField("S6F15", 15, "CEID (Collection Event ID: U4)", SecsValueType.U4),

                    // === S6F16: Event Report Data (response to S6F15) ===
                    new SECSMessageTemplate
                    {
                        Name = "S6F16", StreamNumber = S6Stream, FunctionNumber = 16,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "Event Report Data (same structure as S6F11: DATAID CEID + report list)" }
                        }
                    },

                    // === S6F17: Annotated Event Report Request ===
                    S6SingleField("S6F17", 17, "CEID (Collection Event ID: U4)", SecsValueType.U4),

                    // === S6F18: Annotated Event Report Data ===
                    new SECSMessageTemplate
                    {
                        Name = "S6F18", StreamNumber = S6Stream, FunctionNumber = 18,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "Annotated Event Report Data (same structure as S6F13)" }
                        }
                    },

                    // === S6F19: Individual Report Request ===
                    S6SingleField("S6F19", 19, "RPTID (Report ID: U4)", SecsValueType.U4),

                    // === S6F20: Individual Report Data ===
                    new SECSMessageTemplate
                    {
                        Name = "S6F20", StreamNumber = S6Stream, FunctionNumber = 20,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "Variable Data List (L:n of report variable values V)" }
                        }
                    },

                    // === S6F21: Annotated Individual Report Request ===
                    S6SingleField("S6F21", 21, "RPTID (Report ID: U4)", SecsValueType.U4),

                    // === S6F22: Annotated Individual Report Data ===
                    new SECSMessageTemplate
                    {
                        Name = "S6F22", StreamNumber = S6Stream, FunctionNumber = 22,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "Annotated Variable List (L:n, each L:2 VID V)" }
                        }
                    },

                    // === S6F23: Request Spooled Data ===
                    S6SingleField("S6F23", 23, "RSDC (Request Spooled Data Code: B:1)", SecsValueType.B),

                    // === S6F24: Request Spooled Data Acknowledge ===
                    S6SingleField("S6F24", 24, "RSDA (Request Spooled Data Ack Code: B:1)", SecsValueType.B),

                    // === S6F25: Notification Report ===
                    new SECSMessageTemplate
                    {
                        Name = "S6F25", StreamNumber = S6Stream, FunctionNumber = 25,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "Notification Report (L:7 DATAID OPID LINKID RCPSPEC RMCHGSTAT + attribute lists + RMACK/errors)" }
                        }
                    },

                    // === S6F26: Notification Acknowledge ===
                    S6Ackc6("S6F26", 26),

                    // === S6F27: Trace Sample Report ===
                    S6ListWithChildren("S6F27", 27,
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("TRID (Trace Request ID: U4)", SecsValueType.U4),
                        ("Trace Sample List (L:n, each L:p RPTID + variable value reports)", SecsValueType.L)),

                    // === S6F28: Trace Sample Report Acknowledge ===
                    S6SingleField("S6F28", 28, "TRID (Trace Request ID: U4)", SecsValueType.U4),

                    // === S6F29: Historical Data Request ===
                    S6SingleField("S6F29", 29, "TRID (Trace Request ID: U4)", SecsValueType.U4),

                    // === S6F30: Historical Data Report ===
                    S6ListWithChildren("S6F30", 30,
                        ("TRID (Trace Request ID: U4)", SecsValueType.U4),
                        ("Report Data List (L:n, each L:2 RPTID + L:m variable values V)", SecsValueType.L),
                        ("ERRCODE (Error code: U4, zero-length when no error)", SecsValueType.U4)),
                };

                // Set parent name for all body items
                foreach (var template in templates)
                {
                    // Header-only templates have an empty but non-null Value list, so this inner
                    // loop simply does nothing for them.
                    foreach (var body in template.Value)
                    {
                        // Every body is stamped with its owner's Name before anything is added, so
                        // for S6F5 the root list and its DATAID and DATALENGTH items all carry
                        // "S6F5".
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                // Templates and their nested bodies are queued as one batch; the next save writes
                // them all together.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                // First save: the templates and bodies are persisted here, before
                // WireListParentIds runs.
                await context.SaveChangesAsync();

                // Wire ParentListId mappings after save
                WireListParentIds(templates);
                // WireListParentIds runs on the in-memory list only after the first save, and
                // whatever it changes on those tracked objects is written by this second save.
                // Moving it before the first save, or dropping this call, changes what reaches the
                // store.
                await context.SaveChangesAsync();

                // count is the number of templates built, one per function from S6F0 to S6F30, so
                // it reports 31; body items are not counted.
                return Ok(new { message = "S6 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                // Error text starts from the outer exception message; only one level of inner
                // exception is added, and deeper ones appear only in stackTrace.
                var innerMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    // An outer message "X" with an inner message "Y" yields "X | Inner: Y".
                    innerMessage += " | Inner: " + ex.InnerException.Message;
                }
                // The full ToString of the exception, including stack trace and inner exceptions,
                // is returned to the caller next to the combined message.
                return BadRequest(new { message = "Error initializing S6 templates", error = innerMessage, stackTrace = ex.ToString() });
            }
        }

        #region S6 Template Helpers

        /// <summary>
        /// Builds a stream 6 template with no body items, for messages that carry only a header.
        /// Value is an empty list rather than null, so the later loops over it run without a null
        /// check.
        /// </summary>
        private static SECSMessageTemplate S6HeaderOnly(string name, byte function)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S6Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// Builds a stream 6 template whose whole body is one item of the given type and label,
        /// with no list root around it.
        /// </summary>
        private static SECSMessageTemplate S6SingleField(string name, byte function,
            string label,
            SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S6Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody
                    {
                        // Position 0 is the only position used, so the body is a lone item rather
                        // than a list.
                        OrderPosition = 0,
                        DataType = dataType,
                        Label = label
                    }
                }
            };
        }

        /// <summary>
        /// Shorthand for a single B-typed ACKC6 field with a fixed label, so every acknowledge
        /// built through it, such as S6F2 and S6F12, gets an identical body.
        /// </summary>
        private static SECSMessageTemplate S6Ackc6(string name, byte function)
        {
            return S6SingleField(name, function, "ACKC6 (Acknowledge Code: B:1, 0=Accepted)", SecsValueType.B);
        }

        /// <summary>
        /// Builds a list-shaped stream 6 template. The body list opens with an L item labeled with
        /// the template name plus "_RootList", then holds each child in argument order. For S6F11
        /// with three children that gives four bodies: the root at 0, DATAID at 1, CEID at 2 and
        /// the report list at 3.
        /// </summary>
        private static SECSMessageTemplate S6ListWithChildren(string name, byte function, params (string Label, SecsValueType Type)[] children)
        {
            // The root is created even when no children are passed; in that case the template has
            // just this one L body.
            var bodyItems = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = name + "_RootList"
                }
            };

            // Child positions start at 1 because the root holds 0, so OrderPosition is the
            // argument index plus one. The children sit in the same flat Value list as the root
            // rather than inside it.
            for (int i = 0; i < children.Length; i++)
            {
                bodyItems.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].Type,
                    Label = children[i].Label
                });
            }

            // The stream number comes from S6Stream, the same constant the delete query filters
            // on, so these templates are the ones a later run will remove.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S6Stream,
                FunctionNumber = function,
                Value = bodyItems
            };
        }

        #endregion

        /// <summary>
        /// Follows the same sequence as the stream 6 initializer against S7Stream. It loads and
        /// clears existing stream 7 templates, builds the new list and stamps body names. It then
        /// saves, wires list parents, saves again and returns an action result.
        /// </summary>
        public async Task<object> InitializeS7Templates(TemplateDbShim context)
        {
            // A failure anywhere in the steps below becomes a BadRequest result rather than an
            // exception.
            try
            {
                // Delete existing S7 templates first
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S7Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // With no existing stream 7 rows, the delete phase and its save are skipped.
                if (existingTemplates.Any())
                {
                    foreach (var templateToDelete in existingTemplates)
                    {
                        // Null or empty Value lists are skipped, so only templates that have
                        // bodies go through the recursive body delete.
                        if (templateToDelete.Value != null && templateToDelete.Value.Any())
                        {
                            foreach (var body in templateToDelete.Value)
                            {
                                // Each top-level body is awaited in turn on the shared context
                                // before the templates themselves are marked for removal.
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }

                    // Only marks the stream 7 templates for removal; the save below commits it.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // The deletion is committed here on its own, ahead of the insert batch.
                    await context.SaveChangesAsync();
                }

                // Initialize all SECS II Stream 7 templates
                var templates = new List<SECSMessageTemplate>
                {
                    // === S7F0: Abort Transaction (header only) ===
                    S7HeaderOnly("S7F0", 0),

                    // === S7F1: PP-Load Inquire (V.B) ===
                    S7ListWithChildren("S7F1", 1,
                        ("PPID (Process Program ID: A)", SecsValueType.A),
                        ("LENGTH (Process program length: U4)", SecsValueType.U4)),

                    // === S7F2: PP-Load Grant, Type 2 ===
                    S7AckField("S7F2", 2, "PPGNT (Process Program Grant Code: B:1, 0=Granted, 1=NotGranted, 2=Busy, 3=PPIDNotFound)"),

                    // === S7F3: Process Program Send (V.B) ===
                    S7PpidPpbodyTemplate("S7F3", 3),

                    // === S7F4: Process Program Acknowledge (V.B) ===
                    S7Ackc7("S7F4", 4, "ACKC7 (B:1, 0=Accepted, 1=NotAccepted, 2=PPIDAlreadyExists, 3=InvalidFormat)"),

                    // === S7F5: Process Program Request (V.B) ===
                    S7SingleField("S7F5", 5, "PPID (Process Program ID: A)", SecsValueType.A),

                    // === S7F6: Process Program Data (V.B, same as S7F3) ===
                    S7PpidPpbodyTemplate("S7F6", 6),

                    // === S7F7: Process Program Load Inquire (V.B) ===
                    S7SingleField("S7F7", 7, "MID (Material ID: A)", SecsValueType.A),

                    // === S7F8: Process Program Load Grant (V.B) ===
                    S7ListWithChildren("S7F8", 8,
                        ("PPID (Process Program ID: A)", SecsValueType.A),
                        ("MID (Material ID: A)", SecsValueType.A)),

                    // === S7F9: Request Current Material/Process Matrix (V.B) ===
                    S7HeaderOnly("S7F9", 9),

                    // === S7F10: Matrix Data Send (L:2 PPID list + MID list) ===
                    S7ComplexList("S7F10", 10, "Material/Process Matrix (L:n, each L:2 PPID + L:a MID list)"),

                    // === S7F11: Matrix Update (L:2 PPID list + MID list) ===
                    S7ComplexList("S7F11", 11, "Matrix Update (L:n, each L:2 PPID + L:a MID list)"),

                    // === S7F12: Matrix Update Acknowledge (V.B) ===
                    S7Ackc7("S7F12", 12),

                    // === S7F13: Matrix Delete (L:2 PPID list + MID list) ===
                    S7ComplexList("S7F13", 13, "Matrix Delete (L:n, each L:2 PPID + L:a MID list)"),

                    // === S7F14: Matrix Delete Acknowledge (V.B) ===
                    S7Ackc7("S7F14", 14),

                    // === S7F15: Request PPID List (V.B) ===
                    S7SingleField("S7F15", 15, "MMODE (Matrix Mode: B:1)", SecsValueType.B),

                    // === S7F16: Matrix Data Acknowledge (V.B) ===
                    S7Ackc7("S7F16", 16),

                    // === S7F17: Request Delete by PPID List (V.B) ===
                    new SECSMessageTemplate
                    {
                        Name = "S7F17", StreamNumber = S7Stream, FunctionNumber = 17,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "PPID List (L:n of Process Program IDs to delete: A)" }
                        }
                    },

                    // === S7F18: Delete by PPID Ack (V.B) ===
                    S7Ackc7("S7F18", 18, "ACKC7 (B:1, 0=Deleted, 1=NotDeleted, 2=PPIDNotFound, 3=InUse)"),

                    // === S7F19: Request Current PPID List (V.B) ===
                    S7HeaderOnly("S7F19", 19),

                    // === S7F20: Current PPID List Data (L:2 MMODE PPID list) ===
                    new SECSMessageTemplate
                    {
                        Name = "S7F20", StreamNumber = S7Stream, FunctionNumber = 20,
                        Value = new List<SECSMessageTemplateBody>
                        {
                            new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "PPID List (L:n of Process Program IDs in current directory: A)" }
                        }
                    },

                    // === S7F21: Create Formatted Process Program R.Q (V.B) ===
                    S7HeaderOnly("S7F21", 21),

                    // === S7F22: Process Program Capacity Data (L:5 MDLN SOFTREV CMDMAX BYTMAX CAPLIST) ===
                    S7ComplexList("S7F22", 22, "Process Capabilities (L:5 MDLN SOFTREV CMDMAX BYTMAX + command capability lists)"),

                    // === S7F23: Formatted Process Program Send (V.B) ===
                    S7FormattedPpTemplate("S7F23", 23),

                    // === S7F24: Formatted Process Program Acknowledge (V.B) ===
                    S7Ackc7("S7F24", 24),

                    // === S7F25: Formatted Process Program R.Q (V.B) ===
                    S7SingleField("S7F25", 25, "PPID (Process Program ID: A)", SecsValueType.A),

                    // === S7F26: Formatted Process Program Data (V.B) ===
                    S7FormattedPpTemplate("S7F26", 26),

                    // === S7F27: Post-Download Error Report (V.B) ===
                    S7ListWithChildren("S7F27", 27,
                        ("PPID (Process Program ID: A)", SecsValueType.A),
                        ("Error List (L:n, each L:3 ACKC7A SEQNUM ERRW7)", SecsValueType.L)),

                    // === S7F28: V.B-500 Formatted Process Program Send (V.B) ===
                    S7HeaderOnly("S7F28", 28),

                    // === S7F29: Incomplete Process Program R.Q (V.B) ===
                    S7SingleField("S7F29", 29, "LENGTH (Process program length: U4)", SecsValueType.U4),

                    // === S7F30: Incomplete Process Program Grant (V.B) ===
                    S7AckField("S7F30", 30, "PPGNT (Process Program Grant Code: B:1)"),

                    // === S7F31: Create Formatted Process Program R.Q (Type 1) (V.B) ===
                    S7FormattedPpTemplate("S7F31", 31),

                    // === S7F32: Create Formatted Process Program Acknowledge (Type 1) (V.B) ===
                    S7Ackc7("S7F32", 32),

                    // === S7F33: Change PPID R.Q ===
                    S7SingleField("S7F33", 33, "PPID (Process Program ID: A)", SecsValueType.A),

                    // === S7F34: Change PPID Acknowledge ===
                    S7ListWithChildren("S7F34", 34,
                        ("PPID (Process Program ID: A)", SecsValueType.A),
                        ("UNFLEN (Unformatted length: U4)", SecsValueType.U4),
                        ("FRMLEN (Formatted length: U4)", SecsValueType.U4)),

                    // === S7F35: Process Program Query (V.B) ===
                    S7SingleField("S7F35", 35, "MID (Material ID: A)", SecsValueType.A),

                    // === S7F36: Process Program Query Data (V.B) ===
                    S7ListWithChildren("S7F36", 36,
                        ("MID (Material ID: A)", SecsValueType.A),
                        ("PPID (Process Program ID: A)", SecsValueType.A),
                        ("PPBODY (Process Program Body: B)", SecsValueType.B)),

                    // === S7F37: Equipment PP/Recipe Exchange R.Q (List) ===
                    S7SingleField("S7F37", 37, "DSNAME (Data set name: A)", SecsValueType.A),

                    // === S7F38: Equipment PP/Recipe Exchange Acknowledge (List) ===
                    S7Ackc7("S7F38", 38),

                    // === S7F39: Equipment Recipe Delete PPID R.Q (List) ===
                    S7SingleField("S7F39", 39, "DSNAME (Data set name: A)", SecsValueType.A),

                    // === S7F40: Equipment Recipe Delete PPID Acknowledge (List) ===
                    S7Ackc7("S7F40", 40),

                    // === S7F41: Equipment PP/Recipe Exchange R.Q (List) ===
                    S7SingleField("S7F41", 41, "DSNAME (Data set name: A)", SecsValueType.A),

                    // === S7F42: Equipment PP/Recipe Exchange Acknowledge (List) ===
                    S7Ackc7("S7F42", 42),

                    // === S7F43: Equipment Recipe Delete PPID R.Q (List) ===
                    S7SingleField("S7F43", 43, "DSNAME (Data set name: A)", SecsValueType.A),

                    // === S7F44: Equipment Recipe Delete PPID Acknowledge (List) ===
                    S7Ackc7("S7F44", 44),
                };

                // Set parent name for all body items
                foreach (var template in templates)
                {
                    // Templates from S7HeaderOnly, such as S7F0, S7F9 and S7F19, have empty lists
                    // and contribute nothing here.
                    foreach (var body in template.Value)
                    {
                        // Links each body back to its template by name before insertion; for
                        // example, all three bodies of S7F3 get "S7F3".
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                // All 45 stream 7 templates and their bodies are queued in one batch.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                // The inserts are saved before WireListParentIds runs.
                await context.SaveChangesAsync();

                // Wire ParentListId mappings after save
                WireListParentIds(templates);
                // This second save persists whatever WireListParentIds set on the already saved
                // objects.
                await context.SaveChangesAsync();

                // There is one template per function from S7F0 to S7F44, so count is 45.
                return Ok(new { message = "S7 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                // The message combines the exception text with one level of inner exception text,
                // separated by " | Inner: ".
                var innerMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    innerMessage += " | Inner: " + ex.InnerException.Message;
                }
                // Besides the combined message, the whole exception string is returned in
                // stackTrace.
                return BadRequest(new { message = "Error initializing S7 templates", error = innerMessage, stackTrace = ex.ToString() });
            }
        }

        #region S7 Template Helpers

        /// <summary>
        /// Stream 7 counterpart of the header-only builder: an empty but non-null body list under
        /// S7Stream.
        /// </summary>
        private static SECSMessageTemplate S7HeaderOnly(string name, byte function)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S7Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// Builds a stream 7 template with exactly one body item at position 0 carrying the given
        /// type and label.
        /// </summary>
        private static SECSMessageTemplate S7SingleField(string name, byte function,
            string label,
            SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S7Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody
                    {
                        OrderPosition = 0,
                        DataType = dataType,
                        Label = label
                    }
                }
            };
        }

        /// <summary>
        /// The field is always typed as B and only the label varies, as with the PPGNT fields of
        /// S7F2 and S7F30.
        /// </summary>
        private static SECSMessageTemplate S7AckField(string name, byte function, string label)
        {
            return S7SingleField(name, function, label, SecsValueType.B);
        }

        /// <summary>
        /// Like S7AckField it yields a single B field, but here the label is optional.
        /// </summary>
        private static SECSMessageTemplate S7Ackc7(string name, byte function, string? label = null)
        {
            // A null label falls back to the generic ACKC7 text, which describes only code 0. S7F4
            // and S7F18 pass their own labels that list more codes.
            return S7SingleField(name, function, label ?? "ACKC7 (Acknowledge Code: B:1, 0=Accepted)", SecsValueType.B);
        }

        /// <summary>
        /// Uses the same layout as the stream 6 list builder, under S7Stream: an L root at position
        /// 0 labeled name plus "_RootList", then children at 1..n. S7F34 gets the root, then PPID
        /// at 1, UNFLEN at 2 and FRMLEN at 3.
        /// </summary>
        private static SECSMessageTemplate S7ListWithChildren(string name, byte function, params (string Label, SecsValueType Type)[] children)
        {
            var bodyItems = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = name + "_RootList"
                }
            };

            // Children keep the order given, and each position equals its index plus one because
            // the root holds 0.
            for (int i = 0; i < children.Length; i++)
            {
                bodyItems.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].Type,
                    Label = children[i].Label
                });
            }

            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S7Stream,
                FunctionNumber = function,
                Value = bodyItems
            };
        }

        /// <summary>
        /// Builds a template whose body is one L item at position 0, with the label alone
        /// describing the nested layout. Unlike S7ListWithChildren, it adds no "_RootList" item and
        /// no child items.
        /// </summary>
        private static SECSMessageTemplate S7ComplexList(string name, byte function, string label)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S7Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody
                    {
                        OrderPosition = 0,
                        DataType = SecsValueType.L,
                        Label = label
                    }
                }
            };
        }

        #endregion
        /// <summary>
        /// Shared by S7F3 and S7F6: a list root, then PPID as A at position 1 and PPBODY as B at
        /// position 2.
        /// </summary>
        private static SECSMessageTemplate S7PpidPpbodyTemplate(string name, byte function)
        {
            return S7ListWithChildren(name, function,
                ("PPID (Process Program ID: A, variable length)", SecsValueType.A),
                ("PPBODY (Process Program Body: B, variable length)", SecsValueType.B));
        }
    }
}
