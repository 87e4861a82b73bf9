/*
 * Rebuilds every stored message template for the stream held in S15Stream: it deletes the existing
 * ones and their bodies, then inserts a fixed set covering functions 0 through 54.
 * InitializeS15Templates does the delete and the insert, and the private static builders below
 * create each template in one of a few fixed body shapes. Bodies are stamped with their template's
 * name before insertion. List parent links are wired only after the first save, and a second save
 * persists them. The result, or the caught error, is returned as an HTTP-style response object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FactoryHostBackEnd.Models;
using FactoryHostBackEnd.Database;

namespace FactoryHostBackEnd.Controllers
{
    public partial class SECSMessageTemplateController
    {
        /// <summary>
        /// Replaces rather than merges. Calling it twice leaves the same 55 templates, because the
        /// first pass of the second call removes what the first call stored.
        /// </summary>
        public async Task<object> InitializeS15Templates(TemplateDbShim context)
        {
            try
            {
                // Only templates whose StreamNumber matches S15Stream are loaded, so other
                // streams' templates are never touched. Include pulls in the Value bodies so the
                // loop below can walk them.
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S15Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // When nothing exists yet, both the delete pass and its save are skipped.
                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        // A template stored with a null or empty body list needs no body deletion
                        // and goes straight to RemoveRange.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                // Called for each top-level body before its template is removed,
                                // and awaited one at a time.
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }

                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // This save commits the removal on its own. If anything after it throws, the
                    // stream is left with no S15 templates until the method runs again
                    // successfully.
                    await context.SaveChangesAsync();
                }

                // One entry per function number from 0 to 54, 55 templates in all, each built by
                // one of the helpers below. S15HeaderOnly gives a template with no bodies. Some
                // entries describe whole nested structures only in the label of a single List
                // body, and the RMACK replies share one two-child shape.
                var templates = new List<SECSMessageTemplate>
                {
                    S15HeaderOnly("S15F0",  0),
                    S15ListWithChildren("S15F1", 1,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("RCPSPEC (Recipe specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMDATASIZE (Recipe data size: U4)", GarnoNex.Secs.Values.SecsValueType.Binary)),
                    S15SingleField("S15F2", 2, "RMGRNT (Recipe Management Grant: B:1)", GarnoNex.Secs.Values.SecsValueType.Boolean),
                    S15ListWithChildren("S15F3", 3,
                        ("RNNSSPEC (Recipe namespace specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RNNSCMD (Recipe namespace command: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15RmackAck("S15F4", 4),
                    S15ListWithChildren("S15F5", 5,
                        ("RMNSSPEC (Recipe namespace specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMNEWNS (New namespace name: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15RmackAck("S15F6", 6),
                    S15SingleField("S15F7", 7, "OBJSPEC (Object specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                    S15ComplexList("S15F8", 8, "Recipe Space Data (RMSPACE + RMACK + error list)"),
                    S15SingleField("S15F9", 9, "RCPSPEC (Recipe specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                    S15ComplexList("S15F10", 10, "Recipe Status Data (RCPSTAT RCPVERS + RMACK + error list)"),

                    S15ListWithChildren("S15F11", 11,
                        ("RMNSSPEC (Recipe namespace specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPCLASS (Recipe class: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPNAME (Recipe name: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("AGENT (Agent identifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15ComplexList("S15F12", 12, "Recipe Version Data (AGENT RCPVERS + RMACK + error list)"),
                    S15ComplexList("S15F13", 13, "Recipe Create Request (DATAID RCPUPDT RCPSPEC + RCPATTR list + RCPBODY)"),
                    S15RmackAck("S15F14", 14),

                    S15ComplexList("S15F15", 15, "Recipe Store Request (DATAID RCPSPEC RCPSECCODE + section/attribute/body lists)"),
                    S15ComplexList("S15F16", 16, "Recipe Store Ack (RCPSECCODE + RMACK + error list)"),
                    S15ListWithChildren("S15F17", 17,
                        ("RCPSPEC (Recipe specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPSECCODE (Recipe section code: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15ComplexList("S15F18", 18, "Recipe Retrieve Data (section/attribute/body lists + RMACK + error list)"),

                    S15ListWithChildren("S15F19", 19,
                        ("RCPSPEC (Recipe specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPRENAME (Recipe rename: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPNEWID (New recipe ID: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15RmackAck("S15F20", 20),
                    S15ListWithChildren("S15F21", 21,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("RCPCMD (Recipe command: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMNSSPEC (Recipe namespace specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("OPID (Operation ID: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("AGENT (Agent identifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPID List (L:n recipe IDs: A)", GarnoNex.Secs.Values.SecsValueType.List)),
                    S15ComplexList("S15F22", 22, "Recipe Action Ack (AGENT LINKID RCPCMD + RMACK + error list)"),
                    S15ListWithChildren("S15F23", 23,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("OBJSPEC (Object specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPID List (L:n recipe IDs: A)", GarnoNex.Secs.Values.SecsValueType.List)),

                    S15ComplexList("S15F24", 24, "Recipe Descriptor Data (descriptor lists + RMACK + error list)"),
                    S15ComplexList("S15F25", 25, "Recipe Parameter Update Request (DATAID RMNSSPEC AGENT + L:n RCPPARNM/RCPPARVAL/RCPPARRULE)"),
                    S15RmackAck("S15F26", 26),

                    S15ComplexList("S15F27", 27, "Recipe Download Request (DATAID RCPOWCODE RCPSPEC + RCPATTR list + RCPBODY)"),
                    S15ComplexList("S15F28", 28, "Recipe Download Ack (RCPID + attributes + RMACK + error list)"),

                    S15ComplexList("S15F29", 29, "Recipe Verify Request (DATAID OPID RESPEC + L:m RCPID list)"),
                    S15ComplexList("S15F30", 30, "Recipe Verify Ack (OPID LINKID RCPID + attributes + RMACK + error list)"),

                    S15SingleField("S15F31", 31, "RCPSPEC (Recipe specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                    S15ComplexList("S15F32", 32, "Recipe Upload Data (RCPSPEC + attributes + RCPBODY + RMACK + error list)"),

                    S15ComplexList("S15F33", 33, "Recipe Select Request (DATAID RESPEC + L:r RCPID/parameter selection lists)"),
                    S15RmackAck("S15F34", 34),

                    S15ComplexList("S15F35", 35, "Recipe Delete Request (DATAID RESPEC RCPDEL + L:n RCPID list)"),
                    S15RmackAck("S15F36", 36),

                    S15ListWithChildren("S15F37", 37,
                        ("RMSEGSPEC (Recipe segment specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("OBJTOKEN (Object token: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMGRNT (Grant code: B:1)", GarnoNex.Secs.Values.SecsValueType.Boolean),
                        ("OPID (Operation ID: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPID (Recipe ID: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMCHGTYPE (Change type: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15RmackAck("S15F38", 38),

                    S15ListWithChildren("S15F39", 39,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("RMNSCMD (Namespace command: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMRECSPEC (Recorder specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMSEGSPEC (Segment specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("OBJTOKEN (Object token: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15RmackAck("S15F40", 40),

                    S15ComplexList("S15F41", 41, "DRNS Recorder Modify Request (DATAID RMRECSPEC OBJTOKEN RMNSCMD + change fields)"),
                    S15RmackAck("S15F42", 42),

                    S15ListWithChildren("S15F43", 43,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("OBJSPEC (Object specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("TARGETSPEC (Target specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15ComplexList("S15F44", 44, "DRNS Get Change Data (change request list + RMACK + error list)"),

                    S15ListWithChildren("S15F45", 45,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("RCPSPEC (Recipe specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPNEWID (New recipe ID: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMCHGTYPE (Change type: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15ListWithChildren("S15F46", 46,
                        ("RMCHGTYPE (Change type: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMGRNT (Grant code: B:1)", GarnoNex.Secs.Values.SecsValueType.Boolean),
                        ("OPID (Operation ID: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15ListWithChildren("S15F47", 47,
                        ("DATAID (Data identifier: U4)", GarnoNex.Secs.Values.SecsValueType.Binary),
                        ("OBJSPEC (Object specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMNSSPEC (Recipe namespace specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMRECSPEC (Recorder specifier: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RMSEGSPEC List (L:n segment specifiers: A)", GarnoNex.Secs.Values.SecsValueType.List)),
                    S15ComplexList("S15F48", 48, "DRNS Manager Rebuild Ack (RMACK + error list)"),

                    S15ListWithChildren("S15F49", 49,
                        ("DSNAME (Data set name: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                        ("RCPOWCODE (Recipe owner code: A)", GarnoNex.Secs.Values.SecsValueType.Ascii)),
                    S15SingleField("S15F50", 50, "ACKC15 (Large Recipe Acknowledge: B:1)", GarnoNex.Secs.Values.SecsValueType.Boolean),
                    S15SingleField("S15F51", 51, "DSNAME (Data set name: A)", GarnoNex.Secs.Values.SecsValueType.Ascii),
                    S15SingleField("S15F52", 52, "ACKC15 (Large Recipe Acknowledge: B:1)", GarnoNex.Secs.Values.SecsValueType.Boolean),

                    S15ComplexList("S15F53", 53, "Recipe Verification Send (RCPSPEC RCPID + RMACK + error list)"),
                    S15HeaderOnly("S15F54", 54)
                };

                // S15HeaderOnly templates (F0 and F54) have an empty Value list, so this inner
                // loop does nothing for them.
                foreach (var template in templates)
                {
                    foreach (var body in template.Value)
                    {
                        // Each body carries its owning template's name, set here because the
                        // builders create bodies without it.
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                await context.SECSMessageTemplates.AddRangeAsync(templates);
                // Inserts templates and bodies together. Parent links between bodies are not set
                // yet at this point.
                await context.SaveChangesAsync();

                // Runs only after the first save and works on the same in-memory template objects
                // that were just added.
                WireListParentIds(templates);
                // A second save is needed to store whatever WireListParentIds changed after the
                // first save.
                await context.SaveChangesAsync();

                // count is the number of templates built in this call (55), not the number that
                // were deleted.
                return Ok(new
                {
                    message = "S15 templates initialized successfully",
                    count = templates.Count,
                });
            }
            catch (Exception ex)
            {
                // The inner exception's message is appended when present. For example, an outer
                // message "A" with inner message "B" becomes "A | Inner: B".
                string detail = ex.Message;
                if (ex.InnerException != null)
                    detail += " | Inner: " + ex.InnerException.Message;
                // The full ex.ToString() text, stack trace included, goes back in the response
                // body.
                return BadRequest(new
                {
                    error = "Error initializing S15 templates",
                    message = detail,
                    stackTrace = ex.ToString()
                });
            }
        }

        // ─────────────────────────────────────────────
        // Helper builders
        // ─────────────────────────────────────────────

        private static SECSMessageTemplate S15HeaderOnly(string name, byte function) =>
            new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S15Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };

        /// <summary>
        /// One body at position 0 with the caller's data type and label. Unlike
        /// S15ListWithChildren, there is no wrapping root List body.
        /// </summary>
        private static SECSMessageTemplate S15SingleField(string name, byte function,
            string label, GarnoNex.Secs.Values.SecsValueType dataType) =>
            new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S15Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody
                    {
                        // Position 0 marks the first and only body of this template.
                        OrderPosition = 0,
                        DataType = dataType,
                        Label = label
                    }
                }
            };

        /// <summary>
        /// A single List body with no child bodies. The label alone describes the nested content
        /// (for example, S15F8's "RMSPACE + RMACK + error list"), so that structure is not modelled
        /// as separate bodies.
        /// </summary>
        private static SECSMessageTemplate S15ComplexList(string name, byte function, string label) =>
            new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S15Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody
                    {
                        // The data type is fixed to List whatever the label says.
                        OrderPosition = 0,
                        DataType = GarnoNex.Secs.Values.SecsValueType.List,
                        Label = label
                    }
                }
            };

        /// <summary>
        /// Shared shape for the acknowledge replies (F4, F6, F14, F20, F26, F34, F36, F38, F40,
        /// F42). It yields a root list, a Boolean body at position 1 and a List body at position 2.
        /// </summary>
        private static SECSMessageTemplate S15RmackAck(string name, byte function) =>
            S15ListWithChildren(name, function,
                ("RMACK (Recipe Management Acknowledge: B:1)", GarnoNex.Secs.Values.SecsValueType.Boolean),
                ("Error List (L:p, each L:2 ERRCODE ERRTEXT)", GarnoNex.Secs.Values.SecsValueType.List));

        /// <summary>
        /// Produces a flat list of bodies: a root List body followed by one body per child tuple,
        /// in argument order. Nesting is not expressed here. Only OrderPosition and the labels tell
        /// the root apart from its children.
        /// </summary>
        private static SECSMessageTemplate S15ListWithChildren(string name, byte function,
            params (string Label, GarnoNex.Secs.Values.SecsValueType DataType)[] children)
        {
            // The root List body is always present. With zero children, the template has this
            // single body.
            var bodies = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // The root label is derived from the template name. For example, "S15F3" gives
                    // "S15F3_RootList".
                    OrderPosition = 0,
                    DataType = GarnoNex.Secs.Values.SecsValueType.List,
                    Label = name + "_RootList"
                }
            };

            // Children start at position 1, after the root. For S15F3, RNNSSPEC becomes position 1
            // and RNNSCMD position 2.
            for (int i = 0; i < children.Length; i++)
            {
                // Each child keeps its tuple's DataType and Label unchanged. A List-typed child,
                // such as the RCPID List in S15F21, gets no bodies of its own.
                bodies.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].DataType,
                    Label = children[i].Label
                });
            }

            // Stream and function come from S15Stream and the caller's byte. Name is the template
            // key, and the insert loop later copies it into every body.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S15Stream,
                FunctionNumber = function,
                Value = bodies
            };
        }
    }
}
