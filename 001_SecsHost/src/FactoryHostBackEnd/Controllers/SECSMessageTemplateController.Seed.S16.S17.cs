using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FactoryHostBackEnd.Controllers
{
    /// <summary>
    /// Seeder for S16 (Process Job Management) and S17 (Data Report, Trace and Event Report Management) templates.
    /// Additive to the shared SECSMessageTemplates table — templates of other streams are untouched.
    /// Templates use the position-shifted convention: root list at OrderPosition 0, children at 1+.
    /// </summary>
    public partial class SECSMessageTemplateController
    {
        /// <summary>
        /// Replaces all S16Stream templates with the fixed set below, using the same order as the
        /// S15 seeder: delete, insert, wire, then save again. On failure it returns status 500 with
        /// ex.Message and ex.StackTrace; the inner exception's message is not included.
        /// </summary>
        public async Task<object> InitializeS16Templates(TemplateDbShim context)
        {
            try
            {
                // Bodies are loaded with their templates so that each one can be passed to
                // DeleteTemplateBodyRecursive before the parent rows are removed.
                List<SECSMessageTemplate> existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S16Stream)
                    .Include(t => t.Value)
                    .ToListAsync();
                if (existingTemplates.Any())
                {
                    foreach (SECSMessageTemplate template in existingTemplates)
                        if (template.Value != null && template.Value.Any())
                            foreach (SECSMessageTemplateBody body in template.Value)
                                await DeleteTemplateBodyRecursive(context, body);
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // Deletion is committed by itself here. An exception later in this method
                    // leaves the S16 templates already removed.
                    await context.SaveChangesAsync();
                }

                // Names and function numbers are given separately and never compared, so "S16F65"
                // must be paired with 65 by hand. Functions 31 to 64 are not seeded. Every
                // function number must fit in a byte.
                var templates = new List<SECSMessageTemplate>
                {
                    // --- S16F0: Abort ---
                    S16HeaderOnly("S16F0", 0),

                    // --- S16F1 ---
                    // L:2  DATAID(U4), DATALENGTH(U4)
                    S16ListWithChildren("S16F1", 1,
                        ("DATAID (Data identifier: U4)",   SecsValueType.U4),
                        ("DATALENGTH (Data length in bytes: U4)", SecsValueType.U4)),

                    // --- S16F2 ---
                    S16SingleField("S16F2", 2, "GRANT (Grant code: B:1, 0=Granted, 1=Busy, 2=NoSpace, 3=DuplicateDATAID)", SecsValueType.B),

                    // --- S16F3: Process Job Create Request ---
                    S16ComplexList("S16F3", 3, "Process Job Create Request (DATAID MF MID PRRECIPEMETHOD RCPSPEC recipe params PRPROCESSSTART)"),

                    // --- S16F4: Process Job Create Acknowledge ---
                    S16PrjCreateAck("S16F4", 4),

                    // --- S16F5: Process Job Command Request ---
                    // L:4  DATAID(U4), PRJOBID(A), PRCMDNAME(A), L:n (CPNAME(A)/CPVAL)
                    S16ListWithChildren("S16F5", 5,
                        ("DATAID (Data identifier: U4)", SecsValueType.U4),
                        ("PRJOBID (Process Job ID: A[1..80])", SecsValueType.A),
                        ("PRCMDNAME (Process command: A, e.g. START/STOP/PAUSE/RESUME/ABORT/CANCEL)", SecsValueType.A),
                        ("Command Parameters (L:n CPNAME/CPVAL pairs)", SecsValueType.List)),

                    // --- S16F6: Process Job Command Acknowledge ---
                    S16PrjCmdAck("S16F6", 6),

                    // --- S16F7: Process Job Alert Notify ---
                    S16ComplexList("S16F7", 7, "Process Job Alert Notify (TIMESTAMP PRJOBID PRJOBMILESTONE + ACKA + error list)"),

                    // --- S16F8: Process Job Alert Notify Acknowledge ---
                    S16HeaderOnly("S16F8", 8),

                    // --- S16F9: Process Job Event Notify ---
                    S16ComplexList("S16F9", 9, "Process Job Event Notify (PREVENTID TIMESTAMP PRJOBID + L:n VID/V pairs)"),

                    // --- S16F10: Process Job Event Notify Acknowledge ---
                    S16HeaderOnly("S16F10", 10),

                    // --- S16F11: Enhanced Process Job Create Request ---
                    S16ComplexList("S16F11", 11, "Enhanced Process Job Create (DATAID PRJOBID MF carriers/substrates PRRECIPEMETHOD RCPSPEC recipe params PRPROCESSSTART PRPAUSEEVENT)"),

                    // --- S16F12: Enhanced Process Job Create Acknowledge ---
                    S16PrjCreateAck("S16F12", 12),

                    // --- S16F13: Process Job Alternate Create Request ---
                    // L:2  PRJOBID(A), ORIGPRJOBID(A)
                    S16ListWithChildren("S16F13", 13,
                        ("PRJOBID (New Process Job ID: A[1..80])",        SecsValueType.A),
                        ("ORIGPRJOBID (Original Process Job ID: A[1..80])", SecsValueType.A)),

                    // --- S16F14: Process Job Alternate Create Acknowledge ---
                    S16PrjCreateAck("S16F14", 14),

                    // --- S16F15: Multiple Process Job Create Request ---
                    S16ComplexList("S16F15", 15, "Multiple Process Job Create (DATAID + L:p job definitions, each L:6 as S16F11)"),

                    // --- S16F16: Multiple Process Job Create Acknowledge ---
                    S16ComplexList("S16F16", 16, "Multiple Process Job Create Ack (L:m PRJOBID list + ACKA + error list)"),

                    // --- S16F17: Process Job Dequeue Request ---
                    S16ComplexList("S16F17", 17, "Process Job Dequeue (L:m PRJOBID list)"),

                    // --- S16F18: Process Job Dequeue Acknowledge ---
                    S16ComplexList("S16F18", 18, "Process Job Dequeue Ack (L:m PRJOBID removed + ACKA + error list)"),

                    // --- S16F19: Process Job List Request ---
                    S16HeaderOnly("S16F19", 19),

                    // --- S16F20: Process Job List Reply ---
                    S16ComplexList("S16F20", 20, "Process Job List (L:m PRJOBID/PRSTATE pairs)"),

                    // --- S16F21: Process Job Space Request ---
                    S16HeaderOnly("S16F21", 21),

                    // --- S16F22: Process Job Space Reply ---
                    S16SingleField("S16F22", 22, "PRJOBSPACE (Available process job space: U2)", SecsValueType.U2),

                    // --- S16F23: Process Job Recipe Variables Set Request ---
                    // L:2  PRJOBID(A), L:n (RCPPARNM(A)/RCPPARVAL)
                    S16ListWithChildren("S16F23", 23,
                        ("PRJOBID (Process Job ID: A[1..80])", SecsValueType.A),
                        ("RECVARIABLELIST (L:n RCPPARNM/RCPPARVAL pairs)", SecsValueType.List)),

                    // --- S16F24: Process Job Recipe Variables Set Acknowledge ---
                    S16AckOnly("S16F24", 24, "ACKA (Set recipe variables acknowledge) + error list"),

                    // --- S16F25: Set Process Start Method Request ---
                    // L:2  L:m (PRJOBID(A)), PRPROCESSSTART(BOOLEAN)
                    S16ListWithChildren("S16F25", 25,
                        ("PRJOBID List (L:m PRJOBID)", SecsValueType.List),
                        ("PRPROCESSSTART (Process start method: BOOLEAN)", SecsValueType.Boolean)),

                    // --- S16F26: Set Process Start Method Acknowledge ---
                    S16ComplexList("S16F26", 26, "Set Start Method Ack (L:k PRJOBID updated + ACKA + error list)"),

                    // --- S16F27: Control Job Command Request ---
                    // L:3  CTLJOBID(A), CTLJOBCMD(U1), L:2 (CPNAME(A)/CPVAL)
                    S16ListWithChildren("S16F27", 27,
                        ("CTLJOBID (Control Job ID: A)",      SecsValueType.A),
                        ("CTLJOBCMD (Control job command: U1)", SecsValueType.U1),
                        ("Command Parameters (L:2 CPNAME/CPVAL)", SecsValueType.List)),

                    // --- S16F28: Control Job Command Acknowledge ---
                    // L:2  ACKA(BOOLEAN), L:n (ERRCODE(U4), ERRTEXT(A))
                    S16ListWithChildren("S16F28", 28,
                        ("ACKA (Command acknowledge: BOOLEAN)",    SecsValueType.Boolean),
                        ("Error List (L:n ERRCODE/ERRTEXT pairs)", SecsValueType.List)),

                    // --- S16F29: Material Order Mode Request ---
                    S16SingleField("S16F29", 29, "PRMTRLORDER (Material order method: U1)", SecsValueType.U1),

                    // --- S16F30: Material Order Mode Acknowledge ---
                    S16SingleField("S16F30", 30, "ACKA (Set material order acknowledge: BOOLEAN)", SecsValueType.Boolean),
                    // --- S16F65: Extended Control Request ---
                    // Uses the position-shifted convention (root at OrderPosition 0, children at 1+).
                    S16ListWithChildren("S16F65", 65,
                        ("CONTROL_COMMAND (Vendor-specific command: A)", SecsValueType.A),
                        ("CommandParameters (L:m command-specific parameters)", SecsValueType.List)),
                    // --- S16F66: Extended Control Acknowledge ---
                    S16ListWithChildren("S16F66", 66,
                        ("ack_code (BINARY[1]: 0x00=AcceptedExecuted, 0x01=AcceptedPending, 0x02=RejectedInvalidParams, 0x03=RejectedNotReady, 0x04=RejectedUnsupported, 0xFF=VendorError)", SecsValueType.B),
                        ("ReturnData (Optional return data: L[n])", SecsValueType.List)),
                };

                // Copies each template's Name onto its bodies, which refer to their template by
                // that name. Header-only templates carry an empty list and pass through with no
                // work.
                foreach (SECSMessageTemplate messageTemplate in templates)
                    if (messageTemplate.Value != null)
                        foreach (SECSMessageTemplateBody b in messageTemplate.Value)
                            b.SECSMessageTemplateName = messageTemplate.Name;

                // The first save inserts templates and bodies. WireListParentIds then works on
                // rows that are already saved, and the second save persists its changes. Keep this
                // order.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();
                WireListParentIds(templates);
                await context.SaveChangesAsync();

                return Ok(new { Message = $"Successfully initialized {templates.Count} S16 templates", Count = templates.Count });
            }
            catch (Exception ex)
            {
                // Unlike the S15 and S17 seeders, this reply carries only the top-level message
                // and stack trace, and uses status 500 instead of BadRequest.
                return StatusCode(500, new { Message = "Error initializing S16 templates", Error = ex.Message, StackTrace = ex.StackTrace });
            }
        }

        #region Private helpers

        /// <summary>
        /// Value = [] gives an empty list rather than null, so header-only messages such as S16F0,
        /// F8, F10, F19 and F21 get no body rows and pass the loops safely.
        /// </summary>
        private static SECSMessageTemplate S16HeaderOnly(string name, byte function) =>
            new() { Name = name, StreamNumber = S16Stream, FunctionNumber = function, Value = [] };

        /// <summary>
        /// Holds one item at position 0 with no root list, so that item is the whole body. For
        /// example, S16F22 stores a single U2 row for PRJOBSPACE.
        /// </summary>
        private static SECSMessageTemplate S16SingleField(string name, byte function, string label, SecsValueType dataType) =>
            new()
            {
                Name = name, StreamNumber = S16Stream, FunctionNumber = function,
                Value = [ new SECSMessageTemplateBody { OrderPosition = 0, DataType = dataType, Label = label } ]
            };

        /// <summary>
        /// Holds a single List row at position 0 whose structure is described only in its label.
        /// Nested items such as S16F3's recipe parameters are not stored as separate rows.
        /// </summary>
        private static SECSMessageTemplate S16ComplexList(string name, byte function, string label) =>
            new()
            {
                Name = name, StreamNumber = S16Stream, FunctionNumber = function,
                Value = [ new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.List, Label = label } ]
            };

        /// <summary>S16F4, S16F12, S16F14: L:3 [ PRJOBID(A), ACKA(BOOLEAN), L:n ERRCODE/ERRTEXT ]</summary>
        private static SECSMessageTemplate S16PrjCreateAck(string name, byte function)
            => S16ListWithChildren(name, function,
                ("PRJOBID (Process Job ID echo: A[1..80])", SecsValueType.A),
                ("ACKA (Creation acknowledge: BOOLEAN)",    SecsValueType.Boolean),
                ("Error List (L:n ERRCODE/ERRTEXT pairs)",  SecsValueType.List));

        /// <summary>S16F6: L:3 [ PRJOBID(A), ACKA(BOOLEAN), L:n ERRCODE/ERRTEXT ]</summary>
        private static SECSMessageTemplate S16PrjCmdAck(string name, byte function)
            => S16ListWithChildren(name, function,
                ("PRJOBID (Process Job ID echo: A[1..80])", SecsValueType.A),
                ("ACKA (Command acknowledge: BOOLEAN)",     SecsValueType.Boolean),
                ("Error List (L:n ERRCODE/ERRTEXT pairs)",  SecsValueType.List));

        /// <summary>S16F24: L:2 [ ACKA(BOOLEAN), L:n (ERRCODE/ERRTEXT) ]</summary>
        private static SECSMessageTemplate S16AckOnly(string name, byte function, string label)
            => S16ListWithChildren(name, function,
                ("ACKA (Acknowledge: BOOLEAN)",          SecsValueType.Boolean),
                ("Error List (L:n ERRCODE/ERRTEXT pairs)", SecsValueType.List));

        /// <summary>
        /// Builds a structured template where position 0 is an L:n root list and
        /// positions 1..n are named children typed primitives or nested Lists.
        /// </summary>
        private static SECSMessageTemplate S16ListWithChildren(
            string name, byte function, params (string label, SecsValueType dataType)[] children)
        {
            // The root List always takes position 0 and is labelled with the template name
            // followed by "_RootList", for example "S16F5_RootList".
            List<SECSMessageTemplateBody> body = [
                new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.List, Label = $"{name}_RootList" }
            ];
            // Children follow in argument order at i + 1. S16F5 gives DATAID at 1, PRJOBID at 2,
            // PRCMDNAME at 3 and the command parameter list at 4.
            for (int i = 0; i < children.Length; i++)
                body.Add(new SECSMessageTemplateBody { OrderPosition = i + 1, DataType = children[i].dataType, Label = children[i].label });
            return new SECSMessageTemplate { Name = name, StreamNumber = S16Stream, FunctionNumber = function, Value = body };
        }

        #endregion

        /// <summary>
        /// Runs the same replace-then-seed sequence for S17Stream and leaves other streams
        /// untouched. On failure it returns BadRequest with the outer message, one level of inner
        /// message, and ex.ToString().
        /// </summary>
        public async Task<object> InitializeS17Templates(TemplateDbShim context)
        {
            try
            {
                // Bodies are loaded with their templates so that each one can be passed to
                // DeleteTemplateBodyRecursive before the parent rows are removed.
                List<SECSMessageTemplate> existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S17Stream)
                    .Include(t => t.Value)
                    .ToListAsync();
                if (existingTemplates.Any())
                {
                    foreach (SECSMessageTemplate template in existingTemplates)
                        if (template.Value != null && template.Value.Any())
                            foreach (SECSMessageTemplateBody b in template.Value)
                                await DeleteTemplateBodyRecursive(context, b);
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // The removal is committed on its own. If a later step throws, the S17
                    // templates are already gone.
                    await context.SaveChangesAsync();
                }

                // Seeds S17F0 through S17F14, fifteen templates in all. Names and function numbers
                // are written separately and must be kept in step by hand.
                var templates = new List<SECSMessageTemplate>
                {
                    // --- S17F0: Abort ---
                    S17HeaderOnly("S17F0", 0),

                    // --- S17F1: Data Report Create Request ---
                    // L:4  DATAID(U4), RPTID(U4), DATASRC(A), L:n VID(U4)
                    S17ListWithChildren("S17F1", 1,
                        ("DATAID (Data identifier: U4)",               SecsValueType.U4),
                        ("RPTID (Report ID: U4)",                      SecsValueType.U4),
                        ("DATASRC (Data source: A)",                   SecsValueType.A),
                        ("VID List (L:n variable IDs: U4)",            SecsValueType.List)),

                    // --- S17F2: Data Report Create Acknowledge ---
                    // L:2  RPTID(U4), ERRCODE(U4)
                    S17ListWithChildren("S17F2", 2,
                        ("RPTID (Report ID: U4)",      SecsValueType.U4),
                        ("ERRCODE (Error code: U4)",   SecsValueType.U4)),

                    // --- S17F3: Data Report Delete Request ---
                    S17ComplexList("S17F3", 3, "Data Report Delete Request (L:n RPTID list)"),

                    // --- S17F4: Data Report Delete Acknowledge ---
                    S17AckWithErrors("S17F4", 4),

                    // --- S17F5: Trace Create Request ---
                    S17ComplexList("S17F5", 5, "Trace Create Request (DATAID TRID CEED RPTID list TRSPER TOTSMP REPGSZ EVNTSRC/CEID pairs TRAUTOD RPTOC)"),

                    // --- S17F6: Trace Create Acknowledge ---
                    // L:2  TRID(U4), ERRCODE(U4)
                    S17ListWithChildren("S17F6", 6,
                        ("TRID (Trace Request ID: U4)", SecsValueType.U4),
                        ("ERRCODE (Error code: U4)",   SecsValueType.U4)),

                    // --- S17F7: Trace Delete Request ---
                    S17ComplexList("S17F7", 7, "Trace Delete Request (L:n TRID list)"),

                    // --- S17F8: Trace Delete Acknowledge ---
                    S17AckWithErrors("S17F8", 8),

                    // --- S17F9: Link Event Report Create Request ---
                    // L:4  DATAID(U4), EVNTSRC(A), CEID(U4), L:n RPTID(U4)
                    S17ListWithChildren("S17F9", 9,
                        ("DATAID (Data identifier: U4)",              SecsValueType.U4),
                        ("EVNTSRC (Event source: A)",                 SecsValueType.A),
                        ("CEID (Collection Event ID: U4)",            SecsValueType.U4),
                        ("RPTID List (L:n report IDs: U4)",           SecsValueType.List)),

                    // --- S17F10: Link Event Report Create Acknowledge ---
                    S17ListWithChildren("S17F10", 10,
                        ("EVNTSRC (Event source: A)",                 SecsValueType.A),
                        ("CEID (Collection Event ID: U4)",            SecsValueType.U4),
                        ("ERRCODE (Error code: U4)",                  SecsValueType.U4)),

                    // --- S17F11: Link Event Report Delete Request ---
                    // L:3  EVNTSRC(A), CEID(U4), RPTID(U4)
                    S17ListWithChildren("S17F11", 11,
                        ("EVNTSRC (Event source: A)",                 SecsValueType.A),
                        ("CEID (Collection Event ID: U4)",            SecsValueType.U4),
                        ("RPTID (Report ID: U4)",                     SecsValueType.U4)),

                    // --- S17F12: Link Event Report Delete Acknowledge ---
                    S17ListWithChildren("S17F12", 12,
                        ("EVNTSRC (Event source: A)",                 SecsValueType.A),
                        ("CEID (Collection Event ID: U4)",            SecsValueType.U4),
                        ("RPTID (Report ID: U4)",                     SecsValueType.U4),
                        ("ERRCODE (Error code: U4)",                  SecsValueType.U4)),

                    // --- S17F13: Trace Reset Request ---
                    S17ComplexList("S17F13", 13, "Trace Reset Request (L:n TRID list)"),

                    // --- S17F14: Trace Reset Acknowledge ---
                    S17AckWithErrors("S17F14", 14),
                };

                // Copies each template's Name onto its bodies, which refer to their template by
                // that name; S17F0's empty list needs no work.
                foreach (SECSMessageTemplate messageTemplate in templates)
                    if (messageTemplate.Value != null)
                        foreach (SECSMessageTemplateBody b in messageTemplate.Value)
                            b.SECSMessageTemplateName = messageTemplate.Name;

                // Save first, then wire, then save again: WireListParentIds runs only on rows that
                // have already been inserted, and the second save persists its changes.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();
                WireListParentIds(templates);
                await context.SaveChangesAsync();

                return Ok(new { Message = "S17 templates initialized successfully", Count = templates.Count });
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                // Only the first inner exception is added to the message; deeper causes appear
                // only through ex.ToString() in StackTrace.
                if (ex.InnerException != null) message += " | Inner: " + ex.InnerException.Message;
                return BadRequest(new { Message = "Error initializing S17 templates", Error = message, StackTrace = ex.ToString() });
            }
        }

        #region Private helpers

        /// <summary>
        /// Value = [] gives an empty list rather than null, so S17F0 has no body rows and needs no
        /// null handling in the loops.
        /// </summary>
        private static SECSMessageTemplate S17HeaderOnly(string name, byte function) =>
            new() { Name = name, StreamNumber = S17Stream, FunctionNumber = function, Value = [] };

        /// <summary>
        /// Holds a single List row at position 0 whose layout is described only in its label; for
        /// example, S17F5's trace fields are not stored as separate rows.
        /// </summary>
        private static SECSMessageTemplate S17ComplexList(string name, byte function, string label) =>
            new()
            {
                Name = name, StreamNumber = S17Stream, FunctionNumber = function,
                Value = [ new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.List, Label = label } ]
            };

        /// <summary>
        /// Shared reply layout for S17F4, F8 and F14: the root list at 0, ACKA at 1 and the error
        /// list at 2.
        /// </summary>
        private static SECSMessageTemplate S17AckWithErrors(string name, byte function)
            => S17ListWithChildren(name, function,
                ("ACKA (Acknowledge: BOOLEAN)",               SecsValueType.Boolean),
                ("Error List (L:m TRID/RPTID + ERRCODE + ERRTEXT)", SecsValueType.List));

        /// <summary>
        /// Builds a structured template where position 0 is an L:n root list and
        /// positions 1..n are named children typed primitives or nested Lists.
        /// </summary>
        private static SECSMessageTemplate S17ListWithChildren(
            string name, byte function, params (string label, SecsValueType dataType)[] children)
        {
            // The root List always takes position 0 and is labelled with the template name
            // followed by "_RootList", for example "S17F9_RootList".
            List<SECSMessageTemplateBody> body = [
                new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.List, Label = $"{name}_RootList" }
            ];
            // Children follow at i + 1 in argument order. S17F9 gives DATAID at 1, EVNTSRC at 2,
            // CEID at 3 and the RPTID list at 4.
            for (int i = 0; i < children.Length; i++)
                body.Add(new SECSMessageTemplateBody { OrderPosition = i + 1, DataType = children[i].dataType, Label = children[i].label });
            return new SECSMessageTemplate { Name = name, StreamNumber = S17Stream, FunctionNumber = function, Value = body };
        }

        #endregion
    }
}
