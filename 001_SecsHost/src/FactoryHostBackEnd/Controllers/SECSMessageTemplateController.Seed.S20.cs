/*
 * Rebuilds the stream 20 message templates: existing templates for that stream and their bodies
 * are deleted first, then one template per function number from 0 to 34 is built with small
 * factory helpers and saved. Each helper sets the stream number and produces a flat list of body
 * rows ordered by OrderPosition. List messages get either a root list row followed by flat child
 * rows, or a single list row whose label describes the layout as text. After the first save,
 * WireListParentIds runs over the new templates and a second save stores what it changed. Any
 * exception is caught and returned as an error result with the message, one inner message and the
 * full exception text.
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
        /// Only rows whose StreamNumber equals S20Stream are removed, so other streams keep their
        /// templates. Because it deletes before inserting, a second call gives the same 35
        /// templates rather than duplicates. The delete is saved on its own before the insert, so a
        /// failure later in the method leaves stream 20 with no templates at all.
        /// </summary>
        public async Task<object> InitializeS20Templates(TemplateDbShim context)
        {
            // The try wraps the query as well as both saves, so database errors at any stage come
            // back as the BadRequest result rather than escaping the method.
            try
            {
                // Only seed S20 templates — do not touch existing S10/S16/S19/S21 templates
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S20Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // With no matches, nothing is deleted or saved and the method goes straight to
                // building the new set.
                if (existingTemplates.Any())
                {
                    foreach (var t in existingTemplates)
                    {
                        // Templates whose Value is null or empty skip body deletion and are only
                        // removed together with the others below.
                        if (t.Value != null && t.Value.Any())
                        {
                            foreach (var body in t.Value)
                                await DeleteTemplateBodyRecursive(context, body);
                        }
                    }
                    // Bodies go through DeleteTemplateBodyRecursive before their templates are
                    // removed, and this save commits all removals before any new rows are added.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                // Filled in function order F0 to F34, giving 35 entries; this list's Count is the
                // number reported in the success response.
                var templates = new List<SECSMessageTemplate>();

                // S20F0 — RMS Abort / Clean Message
                templates.Add(S20HeaderOnly("S20F0", 0));

                // S20F1 — S20 Set SRO Attribute Send
                templates.Add(S20ListWithChildren("S20F1", 1,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("AUTOPOST (Auto post: BOOLEAN)", SecsValueType.Boolean),
                    ("AUTOCLEAR (Auto clear: BOOLEAN)", SecsValueType.Boolean),
                    ("RETAINRECIPE (Retain recipe: BOOLEAN)", SecsValueType.Boolean),
                    ("AUTOCLOSE (Auto close: BOOLEAN)", SecsValueType.Boolean)
                ));

                // S20F2 — S20 Set SRO Attribute Ack
                templates.Add(S20SingleField("S20F2", 2, "SSAACK (Set SRO Attributes Ack: B:1)", SecsValueType.Binary));

                // S20F3 — S20 Get Operation ID List Send
                templates.Add(S20ListWithChildren("S20F3", 3,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A)
                ));

                // S20F4 — S20 Get Operation ID List Ack
                templates.Add(S20ComplexList("S20F4", 4, "Get Operation ID List Ack (L:n OPEID list)"));

                // S20F5 — S20 Operation ID List Event Send (Open Connection Event)
                templates.Add(S20ComplexList("S20F5", 5, "Open Connection Event Send (OBJID OBJTYPE OPETYPE RMSUSERID RMSPWD EQUSERID OPEID)"));

                // S20F6 — S20 Operation ID List Event Ack (Open Connection Event Ack)
                templates.Add(S20ListWithChildren("S20F6", 6,
                    ("OPEID (Operation ID: A)", SecsValueType.A),
                    ("OCEACK (Open connection event ack: B:1)", SecsValueType.Binary)
                ));

                // S20F7 — S20 Close Connection Event Send
                templates.Add(S20ListWithChildren("S20F7", 7,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A)
                ));

                // S20F8 — S20 Close Connection Event Ack
                templates.Add(S20ListWithChildren("S20F8", 8,
                    ("OPEID (Operation ID: A)", SecsValueType.A),
                    ("OCEACK (Close connection event ack: B:1)", SecsValueType.Binary)
                ));

                // S20F9 — S20 Clear Operation Request
                templates.Add(S20ListWithChildren("S20F9", 9,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A)
                ));

                // S20F10 — S20 Clear Operation Ack
                templates.Add(S20SingleField("S20F10", 10, "COACK (Clear operation ack: B:1)", SecsValueType.Binary));

                // S20F11 — S20 Get RecipeXID List Request
                templates.Add(S20ListWithChildren("S20F11", 11,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A)
                ));

                // S20F12 — S20 Get RecipeXID List Ack
                templates.Add(S20ComplexList("S20F12", 12, "Get RecipeXID List Ack (L:n RecipeXID L:9 fields + GRXLACK)"));

                // S20F13 — S20 Delete Recipe Request
                templates.Add(S20ComplexList("S20F13", 13, "Delete Recipe Request (OBJID OBJTYPE OPETYPE OPEID + L:n RecipeXID list)"));

                // S20F14 — S20 Delete Recipe Ack
                templates.Add(S20SingleField("S20F14", 14, "DRRACK (Delete recipe ack: B:1)", SecsValueType.Binary));

                // S20F15 — S20 Write Recipe Request
                templates.Add(S20ComplexList("S20F15", 15, "Write Recipe Request (OBJID OBJTYPE OPETYPE OPEID + L:n recipe L:10 + RCPBODYA)"));

                // S20F16 — S20 Write Recipe Ack
                templates.Add(S20SingleField("S20F16", 16, "WRACK (Write recipe ack: B:1)", SecsValueType.Binary));

                // S20F17 — S20 Read Recipe Request
                templates.Add(S20ComplexList("S20F17", 17, "Read Recipe Request (OBJID OBJTYPE OPETYPE OPEID + L:n RecipeXID list)"));

                // S20F18 — S20 Read Recipe Ack
                templates.Add(S20ComplexList("S20F18", 18, "Read Recipe Ack (L:n recipe L:10 + RCPBODYA + RRACK)"));

                // S20F19 — S20 Query RecipeXID List Request
                templates.Add(S20ListWithChildren("S20F19", 19,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A)
                ));

                // S20F20 — S20 Query RecipeXID List Event Ack
                templates.Add(S20ComplexList("S20F20", 20, "Query RecipeXID List Event Ack (OPEID + L:n RecipeXID list + QRXLEACK)"));

                // S20F21 — S20 Query Recipe Event Send
                templates.Add(S20ComplexList("S20F21", 21, "Query Recipe Event Send (OBJID OBJTYPE OPETYPE OPEID + L:n RecipeXID list)"));

                // S20F22 — S20 Query Recipe Event Ack
                templates.Add(S20SingleField("S20F22", 22, "QREACK (Query recipe event ack: B:1)", SecsValueType.Binary));

                // S20F23 — S20 Post Recipe Event Send
                templates.Add(S20ComplexList("S20F23", 23, "Post Recipe Event Send (OBJID OBJTYPE OPETYPE OPEID + L:n recipe L:10 + RCPBODYA)"));

                // S20F24 — S20 Post Recipe Event Ack
                templates.Add(S20SingleField("S20F24", 24, "PREACK (Post recipe event ack: B:1)", SecsValueType.Binary));

                // S20F25 — S20 Set PRC Attribute Send
                templates.Add(S20ListWithChildren("S20F25", 25,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("MAXNUMBERLIST (Max number list: U4)", SecsValueType.U4),
                    ("MAXTIME (Max time: U4)", SecsValueType.U4),
                    ("PRCPREEXECHK (Pre-execution check: BOOLEAN)", SecsValueType.Boolean)
                ));

                // S20F26 — S20 Set PRC Attribute Ack
                templates.Add(S20SingleField("S20F26", 26, "SPAACK (Set PRC attributes ack: B:1)", SecsValueType.Binary));

                // S20F27 — S20 PreSpecify Recipe Request
                templates.Add(S20ComplexList("S20F27", 27, "PreSpecify Recipe Request (OBJID OBJTYPE OPETYPE OPEID PRJOBID + L:n RecipeXID list)"));

                // S20F28 — S20 PreSpecify Recipe Ack
                templates.Add(S20SingleField("S20F28", 28, "PSRACK (PreSpecify recipe ack: B:1)", SecsValueType.Binary));

                // S20F29 — S20 Query PJ RecipeXID List Request
                templates.Add(S20ListWithChildren("S20F29", 29,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A),
                    ("PRJOBID (Process Job ID: A)", SecsValueType.A)
                ));

                // S20F30 — S20 Query PJ RecipeXID List Event Ack
                templates.Add(S20ComplexList("S20F30", 30, "Query PJ RecipeXID List Event Ack (L:n RecipeXID list + QRXLEACK)"));

                // S20F31 — S20 Pre-Exe Check Event Send
                templates.Add(S20ListWithChildren("S20F31", 31,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A),
                    ("PRJOBID (Process Job ID: A)", SecsValueType.A),
                    ("CHKINFO (Check info: A)", SecsValueType.A)
                ));

                // S20F32 — S20 Pre-Exe Check Event ack
                templates.Add(S20ComplexList("S20F32", 32, "Pre-Exe Check Event Ack (PECRSLT + L:n recipe list + PECEACK)"));

                // S20F33 — S20 PreSpecify Recipe Event Send
                templates.Add(S20ListWithChildren("S20F33", 33,
                    ("OBJID (Object ID: A)", SecsValueType.A),
                    ("OBJTYPE (Object type: A)", SecsValueType.A),
                    ("OPETYPE (Operation type: A)", SecsValueType.A),
                    ("OPEID (Operation ID: A)", SecsValueType.A),
                    ("PRJOBID (Process Job ID: A)", SecsValueType.A)
                ));

                // S20F34 — S20 PreSpecify Recipe Event Ack
                templates.Add(S20SingleField("S20F34", 34, "PSREACK (PreSpecify recipe event ack: B:1)", SecsValueType.Binary));

                // Wire up body names and save
                foreach (var template in templates)
                {
                    // Each body row is linked to its template by copying the template Name onto
                    // it; S20F0 has an empty Value, so nothing is set for it.
                    foreach (var body in template.Value)
                        body.SECSMessageTemplateName = template.Name;
                }

                // The first save inserts the new templates together with every body row attached
                // through Value.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // WireListParentIds receives the same in-memory objects that were just saved, and
                // the following save persists whatever it changed on them, so it has to run after
                // the insert save and before the method returns.
                WireListParentIds(templates);
                await context.SaveChangesAsync();

                // count is templates.Count, which is 35 here, one per function 0 to 34.
                return Ok(new { message = "S20 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                // Only the first inner exception's message is appended, for example "outer |
                // Inner: inner"; deeper causes appear only in the stackTrace field.
                var errorMessage = ex.Message;
                if (ex.InnerException != null)
                    errorMessage += $" | Inner: {ex.InnerException.Message}";

                // stackTrace carries ex.ToString(), which holds the type, message, stack and inner
                // exception chain, and it is returned to the caller as part of the error response.
                return BadRequest(new { message = "Error initializing S20 templates", error = errorMessage, stackTrace = ex.ToString() });
            }
        }

        // ===================== Helper methods for S20 templates =====================

        private static SECSMessageTemplate S20HeaderOnly(string name, byte function)
        {
            // Produces a template with an empty body list, so the message has a header and no
            // items; only S20F0 uses it.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S20Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// Produces exactly one body row at OrderPosition 0 with the given type and label and no
        /// enclosing list, as used for the one-byte acknowledgements such as S20F2.
        /// </summary>
        private static SECSMessageTemplate S20SingleField(string name, byte function, string label, SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S20Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody { OrderPosition = 0, DataType = dataType, Label = label }
                }
            };
        }

        /// <summary>
        /// Produces a single L row at OrderPosition 0 whose label describes the nested layout only
        /// as text; no child rows are created, so the inner items of these messages are not modeled
        /// row by row.
        /// </summary>
        private static SECSMessageTemplate S20ComplexList(string name, byte function, string label)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S20Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = label }
                }
            };
        }

        /// <summary>
        /// Produces a root L row at OrderPosition 0 labeled name plus "_RootList", then one row per
        /// child at positions 1 to n in the order given. For S20F6 this gives "S20F6_RootList" at
        /// 0, OPEID at 1 and OCEACK at 2. Called with no children, only the root row exists. The
        /// rows hold no parent reference here; every row sits in the same flat list.
        /// </summary>
        private static SECSMessageTemplate S20ListWithChildren(string name, byte function, params (string label, SecsValueType type)[] children)
        {
            var bodies = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = $"{name}_RootList" }
            };

            // Children start at i + 1 because position 0 is taken by the root list row.
            for (int i = 0; i < children.Length; i++)
            {
                bodies.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].type,
                    Label = children[i].label
                });
            }

            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S20Stream,
                FunctionNumber = function,
                Value = bodies
            };
        }
    }
}
