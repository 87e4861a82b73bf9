/*
 * Rebuilds the stream 3 message templates in the database. It first deletes every stored template
 * with StreamNumber 3, then builds a fresh list for S3F0 through S3F36 with small factory helpers,
 * saves it, and then links each child body to its template's position 0 list root before saving
 * again. The helpers produce three body shapes: no bodies, one body at position 0, or a list root
 * at position 0 followed by children at positions 1..n. Any exception becomes a BadRequest result
 * that carries the exception text, so callers get a result object rather than a thrown error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarnoNex.Secs.Values;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Controllers
{
    /// <summary>
    /// API endpoints for managing SECS message templates.
    /// </summary>
    public partial class SECSMessageTemplateController
    {
        /// <summary>
        /// Returns an Ok result with the number of templates created, which is 37 for functions 0
        /// to 36 when it succeeds, or a BadRequest result describing the failure. It replaces the
        /// whole set each time, so running it twice leaves one copy of each template, not two.
        /// </summary>
        public async Task<object> InitializeS3Templates(TemplateDbShim context)
        {
            try
            {
                // Remove existing S3F* templates
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == 3)
                    .Include(t => t.Value)
                    .ToListAsync();
                // When no stream 3 templates exist, the delete step and its save are skipped
                // entirely.
                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        // Templates with a null or empty body list, such as header-only ones, have
                        // nothing to pass to DeleteTemplateBodyRecursive and go straight to
                        // removal.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    // The old rows are removed and saved before the new ones are added, so rows
                    // with the same names are never added while the old ones are still stored.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                // Each entry sets StreamNumber 3 and a FunctionNumber that matches the number in
                // its name. Nested list items such as "Material List" are stored as a single L
                // body whose label describes the inner structure. No child bodies are created for
                // their contents.
                var templates = new List<SECSMessageTemplate>
                    {
                        // === S3F0 .. S3F5 ===
                        HeaderOnly("S3F0", 0),
                        HeaderOnly("S3F1", 1),
                        ListWithChildren("S3F2", 2,
                            ("MF (Material Format: B:1)", SecsValueType.B),
                            ("Material List (L:m, each L:3 with LOC QUA MID)", SecsValueType.L)),
                        HeaderOnly("S3F3", 3),
                        ListWithChildren("S3F4", 4,
                            ("MF (Material Format: B:1)", SecsValueType.B),
                            ("Time-to-Completion List (L:m, each L:3 with TTC QUA MID)", SecsValueType.L)),
                        ListWithChildren("S3F5", 5,
                            ("MF (Material Format: B:1)", SecsValueType.B),
                            ("QUA (Quantity: B:1)", SecsValueType.B)),

                        SingleField("S3F6", 6, "ACKC3 (Acknowledge Code: B:1)", SecsValueType.B),
                        ListWithChildren("S3F7", 7,
                            ("MF (Material Format: B:1)", SecsValueType.B),
                            ("QUA (Quantity: B:1)", SecsValueType.B),
                            ("MID (Material ID: A)", SecsValueType.A)),
                        SingleField("S3F8", 8, "ACKC3 (Acknowledge Code: B:1)", SecsValueType.B),
                        ListWithChildren("S3F9", 9,
                            ("MF (Material Format: B:1)", SecsValueType.B),
                            ("EMID (Equivalent Material ID: A, max 16 bytes)", SecsValueType.A)),
                        SingleField("S3F10", 10, "ACKC3 (Acknowledge Code: B:1)", SecsValueType.B),
                        SingleField("S3F11", 11, "PTN (Material Port: B:1)", SecsValueType.B),
                        ListWithChildren("S3F12", 12,
                            ("PTN (Material Port: B:1)", SecsValueType.B),
                            ("MIDRA (Material ID Request Ack Code: B:1, 0=Accepted)", SecsValueType.B),
                            ("MID (Material ID: A, zero-length if unavailable)", SecsValueType.A)),
                        ListWithChildren("S3F13", 13,
                            ("PTN (Material Port: B:1)", SecsValueType.B),
                            ("MID (Material ID: A, zero-length if unavailable)", SecsValueType.A)),
                        SingleField("S3F14", 14, "MIDAC (Material ID Ack Code: B:1)", SecsValueType.B),

                        ListWithChildren("S3F15", 15,
                            ("DATAID (Data identifier: U4)", SecsValueType.U4),
                            ("DATALENGTH (Total bytes to be sent: U4)", SecsValueType.U4)),
                        SingleField("S3F16", 16, "GRANT (Grant Code: B:1)", SecsValueType.B),
                        ListWithChildren("S3F17", 17,
                            ("DATAID (Data identifier: U4)", SecsValueType.U4),
                            ("CARRIERACTION (Carrier action: A)", SecsValueType.A),
                            ("CARRIERID (Carrier identifier: A)", SecsValueType.A),
                            ("PTN (Material Port: B:1)", SecsValueType.B),
                            ("Carrier Attribute List (L:n, each L:2 CATTRID CATTRDATA)", SecsValueType.L)),
                        CaackAckTemplate("S3F18", 18),

                        HeaderOnly("S3F19", 19),
                        CaackAckTemplate("S3F20", 20),

                        // === port group / port control ===
                        ListWithChildren("S3F21", 21,
                            ("PORTGRPNAME (Port group name: A)", SecsValueType.A),
                            ("ACCESSMODE (Port access mode: UI1)", SecsValueType.U1),
                            ("Port List (L:n of PTN: B:1)", SecsValueType.L)),
                        CaackAckTemplate("S3F22", 22),
                        ListWithChildren("S3F23", 23,
                            ("PGRPACTION (Port group action: A)", SecsValueType.A),
                            ("PORTGRPNAME (Port group name: A)", SecsValueType.A),
                            ("Parameter List (L:m, each L:2 PARAMNAME PARAMVAL)", SecsValueType.L)),
                        CaackAckTemplate("S3F24", 24),
                        ListWithChildren("S3F25", 25,
                            ("PORTACTION (Port action: A)", SecsValueType.A),
                            ("PTN (Material Port: B:1)", SecsValueType.B),
                            ("Parameter List (L:m, each L:2 PARAMNAME PARAMVAL)", SecsValueType.L)),
                        CaackAckTemplate("S3F26", 26),
                        ListWithChildren("S3F27", 27,
                            ("ACCESSMODE (Port access mode: UI1)", SecsValueType.U1),
                            ("Port List (L:n of PTN: B:1)", SecsValueType.L)),
                        ListWithChildren("S3F28", 28,
                            ("CAACK (Carrier Action Acknowledge Code: UI1)", SecsValueType.U1),
                            ("Error List (L:n, each L:3 PTN ERRCODE ERRTEXT)", SecsValueType.L)),

                        // === data segments ===
                        ListWithChildren("S3F29", 29,
                            ("LOCID (Location ID: A)", SecsValueType.A),
                            ("CARRIERSPEC (Carrier object specifier: A)", SecsValueType.A),
                            ("DATASEG (Data segment identifier: A)", SecsValueType.A),
                            ("DATALENGTH (Data length in bytes: U4)", SecsValueType.U4)),
                        ListWithChildren("S3F30", 30,
                            ("DATA (Tag data: A)", SecsValueType.A),
                            ("CAACK (Carrier Action Acknowledge Code: UI1)", SecsValueType.U1),
                            ("Error List (L:s, each L:2 ERRCODE ERRTEXT)", SecsValueType.L)),
                        ListWithChildren("S3F31", 31,
                            ("LOCID (Location ID: A)", SecsValueType.A),
                            ("CARRIERSPEC (Carrier object specifier: A)", SecsValueType.A),
                            ("DATASEG (Data segment identifier: A)", SecsValueType.A),
                            ("DATALENGTH (Data length in bytes: U4)", SecsValueType.U4),
                            ("DATA (Tag data to write: A)", SecsValueType.A)),
                        CaackAckTemplate("S3F32", 32),

                        HeaderOnly("S3F33", 33),
                        CaackAckTemplate("S3F34", 34),
                        new SECSMessageTemplate
                        {
                            Name = "S3F35",
                            StreamNumber = 3,
                            FunctionNumber = 35,
                            Value = new List<SECSMessageTemplateBody>
                            {
                                new SECSMessageTemplateBody
                                {
                                    // S3F35 is built inline because its only body is an L item at
                                    // position 0 with a descriptive label. ListWithChildren would
                                    // instead add a "_RootList" root above it, so this template
                                    // has a root but no children to wire.
                                    OrderPosition = 0,
                                    DataType = SecsValueType.L,
                                    Label = "Reticle Transfer Job (L:6 JOBACTION PODID INPTN OUTPTN + attribute lists + reticle lists)"
                                }
                            }
                        },
                        ListWithChildren("S3F36", 36,
                            ("RPMACK (Reticle Pod management acknowledge: UI1)", SecsValueType.U1),
                            ("Error List (L:n, each L:2 ERRCODE ERRTEXT)", SecsValueType.L))
                    };

                // Populate SECSMessageTemplateName on each body
                foreach (var t in templates)
                {
                    // Header-only templates have an empty body list, so this inner loop does
                    // nothing for them.
                    foreach (var b in t.Value)
                        b.SECSMessageTemplateName = t.Name;
                }

                // Adding the templates also adds their body lists, since the bodies are reachable
                // through each template's Value.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // Wire L-item ParentId to the position 0 list root
                WireListParentIds(templates);
                // WireListParentIds reads root.Id and sets ParentId on the child bodies. It runs
                // after the first save has persisted the new rows, and this second save stores the
                // ParentId values it assigned.
                await context.SaveChangesAsync();

                return Ok(new { Message = "S3 templates initialized successfully", Count = templates.Count });
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is appended. For example, an outer message "A"
                // with an inner message "B" becomes "A | Inner: B". The full stack text goes in
                // Details.
                var msg = ex.Message;
                if (ex.InnerException != null)
                    msg += " | Inner: " + ex.InnerException.Message;
                return BadRequest(new { Message = "Error initializing S3 templates", Error = msg, Details = ex.ToString() });
            }
        }

        /// <summary>
        /// Produces a template with no bodies, for functions whose message is header only.
        /// WireListParentIds finds no root here and skips the template.
        /// </summary>
        private static SECSMessageTemplate HeaderOnly(string name, byte function)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = 3,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        /// <summary>
        /// Produces one body at position 0 with the given type. For a non-L type such as B or U1,
        /// WireListParentIds finds no L root and skips the template. Either way there are no
        /// children to link.
        /// </summary>
        private static SECSMessageTemplate SingleField(string name, byte function, string label, SecsValueType dataType)
        {
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = 3,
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
        /// Builds a flat two-level body list with an L root at position 0 labelled name +
        /// "_RootList", followed by one body per child tuple in argument order. For example, S3F5
        /// with two children yields position 0 "S3F5_RootList" (L), position 1 MF (B) and position
        /// 2 QUA (B). With no children, only the root is produced.
        /// </summary>
        private static SECSMessageTemplate ListWithChildren(string name, byte function,
            params (string Label, SecsValueType DataType)[] children)
        {
            var bodies = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = name + "_RootList"
                }
            };
            // Children take positions i + 1, so the first child is 1 and position 0 stays reserved
            // for the root that WireListParentIds looks for.
            for (int i = 0; i < children.Length; i++)
            {
                bodies.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].DataType,
                    Label = children[i].Label
                });
            }
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = 3,
                FunctionNumber = function,
                Value = bodies
            };
        }

        /// <summary>
        /// Shared shape for the acknowledge replies S3F18, 20, 22, 24, 26, 32 and 34: a root list
        /// holding a CAACK U1 code and an error list L body. S3F28 and S3F36 write a similar pair
        /// out directly because their labels differ.
        /// </summary>
        private static SECSMessageTemplate CaackAckTemplate(string name, byte function)
        {
            // <L 2(CAACK, <L n(ERRCODE, ERRTEXT)>)>
            return ListWithChildren(name, function,
                ("CAACK (Carrier Action Acknowledge Code: UI1)", SecsValueType.U1),
                ("Error List (L:n, each L:2 ERRCODE ERRTEXT)", SecsValueType.L));
        }

        /// <summary>
        /// Wire L-item children to their outer list root via ParentId.
        /// </summary>
        private static void WireListParentIds(IEnumerable<SECSMessageTemplate> templates)
        {
            // For each template, it finds the first body at position 0 whose type is L and assigns
            // that body's Id as ParentId to every body at position 1 or higher. Only one level is
            // linked: child L bodies never become parents themselves. Templates without an L root
            // at position 0 are left unchanged.
            foreach (var t in templates)
            {
                var root = t.Value.FirstOrDefault(b => b.OrderPosition == 0 && b.DataType == SecsValueType.L);
                // A template with no bodies, or with a single non-list field at position 0, has no
                // root, so it is skipped.
                if (root == null) continue;
                foreach (var child in t.Value.Where(b => b.OrderPosition > 0))
                    child.ParentId = root.Id;
            }
        }
    }
}
