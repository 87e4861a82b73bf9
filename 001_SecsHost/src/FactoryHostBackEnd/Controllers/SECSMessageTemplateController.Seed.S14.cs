/*
 * Reseeds the stream 14 message templates by first deleting any stored template whose name is in a
 * fixed list, together with its body rows, and then inserting fifteen freshly built templates.
 * Deletion walks body rows depth-first through their ParentId links and marks each row for
 * removal; a single save then commits the removals. Insertion takes two saves: the first stores
 * templates and bodies so each body gets its Id, and the second links every body after position 0
 * to the template's position-0 list body. The caller receives an Ok result with the template
 * count, or a BadRequest result carrying the exception text.
 */
using GarnoNex.Secs.Values;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Controllers
{
    public partial class SECSMessageTemplateController
    {
        /// <summary>
        /// Initial R2R S14 templates for S14F0-F12 and S14F19-F20.
        /// </summary>
        public async Task<object> InitializeS14Templates(TemplateDbShim context)
        {
            // Any exception from the queries or saves lands in the catch below, so the caller gets
            // a BadRequest result rather than an exception. If a later step fails after the
            // deletion save, the old templates are already gone.
            try
            {
                // Drop existing R2R templates first so DB matches seed
                var templateNamesToDelete = new[] { "S14F0", "S14F1", "S14F2", "S14F3", "S14F4", "S14F5", "S14F6", "S14F7", "S14F8", "S14F9", "S14F10", "S14F11", "S14F12", "S14F19", "S14F20" };
                // Include loads each template's Value bodies, so the loop below can walk them
                // without a separate query per template.
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => templateNamesToDelete.Contains(t.Name))
                    .Include(t => t.Value)
                    .ToListAsync();

                // With no matching templates, both the deletion and its save are skipped.
                if (existingTemplates.Any())
                {
                    foreach (var existingTemplate in existingTemplates)
                    {
                        // A template with a null or empty Value has no bodies to walk, but it is
                        // still removed by RemoveRange below.
                        if (existingTemplate.Value != null && existingTemplate.Value.Any())
                        {
                            foreach (var body in existingTemplate.Value)
                            {
                                // The helper only marks rows for removal; nothing reaches the
                                // database until the save after RemoveRange.
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    // Templates are marked after all their bodies, and one save commits both. This
                    // save has to finish before the inserts, because the new templates reuse the
                    // same names.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                var templates = new List<SECSMessageTemplate>();

                // S14F0 has an empty body list, so the linking pass finds no position-0 list body
                // and leaves it unchanged.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F0",
                    StreamNumber = 14,
                    FunctionNumber = 0,
                    Value = new List<SECSMessageTemplateBody>()
                });

                // S14F1 through S14F4 each hold a single L body at position 0 with no siblings, so
                // the linking pass sets no ParentId on them.
                var objectList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "ObjectList" };
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F1",
                    StreamNumber = 14,
                    FunctionNumber = 1,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        objectList
                    }
                });

                var objectResultList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "ObjectResultList" };
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F2",
                    StreamNumber = 14,
                    FunctionNumber = 2,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        objectResultList
                    }
                });

                var reportObjectList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "ObjectList" };
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F3",
                    StreamNumber = 14,
                    FunctionNumber = 3,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        reportObjectList
                    }
                });

                var reportObjectResultList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "ObjectResultList" };
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F4",
                    StreamNumber = 14,
                    FunctionNumber = 4,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        reportObjectResultList
                    }
                });

                // S14F5 — Get Attribute Data
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F5",
                    StreamNumber = 14,
                    FunctionNumber = 5,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.A, Label = "OBJTYPE (Object Type: A[1..40])" }
                    }
                });

                // S14F6 — Get Attribute Data Response
                var s14f6AttributeList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJTYPE_AttributeList" };
                // Bodies after position 0 start with a null ParentId because the list body has no
                // Id yet; the pass after the first save fills it in.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F6",
                    StreamNumber = 14,
                    FunctionNumber = 6,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s14f6AttributeList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJTYPE (Object Type: A[1..40])", ParentId = null }
                    }
                });

                // S14F7 — Get Attribute Name List
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F7",
                    StreamNumber = 14,
                    FunctionNumber = 7,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.A, Label = "OBJTYPE (Object Type: A[1..40])" }
                    }
                });

                // S14F8 — Get Attribute Name List Response
                var s14f8NameList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJTYPE_AttributeNameList" };
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F8",
                    StreamNumber = 14,
                    FunctionNumber = 8,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        s14f8NameList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJTYPE (Object Type: A[1..40])", ParentId = null }
                    }
                });

                // S14F9 — Create Object (Send)
                var createObjectList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJSPEC_OBJTYPE_AttributeList" };
                // Here position 0 is the list, and positions 1 and 2 become its children once
                // linked. The layout is the same shape as S14F6 and S14F8, with one more child.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F9",
                    StreamNumber = 14,
                    FunctionNumber = 9,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        createObjectList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJSPEC (Parent Object Spec: A, empty for top-level)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = SecsValueType.A, Label = "OBJTYPE (Object Type to create: A[1..40])", ParentId = null }
                    }
                });

                // S14F10 — Create Object (Data) Response
                var createObjectResultList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJSPEC_ERRCODE" };
                // The ERRCODE child is U4 while the OBJSPEC child is A. The type of each body is
                // fixed here, per position, not derived later.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F10",
                    StreamNumber = 14,
                    FunctionNumber = 10,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        createObjectResultList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJSPEC (Created Object Spec: A, empty on error)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = SecsValueType.U4, Label = "ERRCODE (Error Code: U4, 0=OK)", ParentId = null }
                    }
                });

                // S14F11 — Delete Object (Send)
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F11",
                    StreamNumber = 14,
                    FunctionNumber = 11,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.A, Label = "OBJSPEC (Object Spec to delete: A)" }
                    }
                });

                // S14F12 — Delete Object Response
                var deleteObjectResultList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJSPEC_ERRCODE" };
                // S14F12 has the same three-body layout and types as S14F10; only the labels
                // differ.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F12",
                    StreamNumber = 14,
                    FunctionNumber = 12,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        deleteObjectResultList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJSPEC (Deleted Object Spec: A)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = SecsValueType.U4, Label = "ERRCODE (Error Code: U4, 0=OK)", ParentId = null }
                    }
                });

                // S14F19 — Execute Service
                var execParamList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJSPEC_ServiceName_DATAID_ParameterList" };
                // S14F19 has four bodies, so positions 1, 2 and 3 will all point to the position-0
                // list body.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F19",
                    StreamNumber = 14,
                    FunctionNumber = 19,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        execParamList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJSPEC (Target Object Spec: A)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = SecsValueType.A, Label = "ServiceName (Service to execute: A[1..40])", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 3, DataType = SecsValueType.U4, Label = "DATAID (Data ID for correlation: U4)", ParentId = null }
                    }
                });

                // S14F20 — Service Execution Complete
                var svcCompleteList = new SECSMessageTemplateBody { OrderPosition = 0, DataType = SecsValueType.L, Label = "OBJSPEC_DATAID_ERRCODE" };
                // S14F20 mixes one A child with two U4 children under its list.
                templates.Add(new SECSMessageTemplate
                {
                    Name = "S14F20",
                    StreamNumber = 14,
                    FunctionNumber = 20,
                    Value = new List<SECSMessageTemplateBody>
                    {
                        svcCompleteList,
                        new SECSMessageTemplateBody { OrderPosition = 1, DataType = SecsValueType.A, Label = "OBJSPEC (Target Object Spec: A)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 2, DataType = SecsValueType.U4, Label = "DATAID (Matching Data ID: U4)", ParentId = null },
                        new SECSMessageTemplateBody { OrderPosition = 3, DataType = SecsValueType.U4, Label = "ERRCODE (Error Code: U4, 0=OK)", ParentId = null }
                    }
                });

                // Each body is stamped with its template's name before insertion, so the name link
                // exists when the bodies are first saved.
                foreach (var t in templates)
                {
                    foreach (var body in t.Value)
                    {
                        // The template objects are still in memory here, so t.Name is the literal
                        // name set above.
                        body.SECSMessageTemplateName = t.Name;
                    }
                }

                // The bodies go in through the templates' Value lists, so the template and body
                // rows are added together.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                // This first save gives each body the Id that the next loop reads. Before it,
                // parentBody.Id would not yet hold the stored row's key.
                await context.SaveChangesAsync();

                // The loop only changes ParentId on entities already loaded in the context; the
                // save after it writes those changes.
                foreach (var t in templates)
                {
                    // A parent is chosen only when position 0 holds an L body. S14F5, S14F7 and
                    // S14F11 have an A body at position 0, so they get null here. They also have
                    // no later bodies, so nothing is lost.
                    var parentBody = t.Value.FirstOrDefault(b => b.OrderPosition == 0 && b.DataType == SecsValueType.L);
                    if (parentBody != null)
                    {
                        // Every body after position 0 becomes a direct child of the list, so the
                        // tree is only one level deep. For S14F20 the bodies at positions 1, 2 and
                        // 3 all get the list body's Id.
                        foreach (var body in t.Value.Where(b => b.OrderPosition > 0))
                        {
                            body.ParentId = parentBody.Id;
                        }
                    }
                }

                // This second save writes only the ParentId updates. Without it, the children stay
                // unlinked in the database even though the inserts succeeded.
                await context.SaveChangesAsync();

                // templates.Count is 15 here: the thirteen functions 0 through 12 plus 19 and 20.
                return Ok(new { message = "S14 templates initialized successfully", count = templates.Count });
            }
            catch (Exception ex)
            {
                // The outer message comes first; when there is an inner exception, its message
                // follows after a " | Inner: " separator. Only one level of inner exception is
                // read.
                var msg = ex.Message;
                if (ex.InnerException != null)
                    msg += " | Inner: " + ex.InnerException.Message;
                // ex.ToString() adds the exception type and stack trace to the response body
                // alongside the combined message.
                return BadRequest(new { message = "Error initializing S14 templates", error = msg, stackTrace = ex.ToString() });
            }
        }

        /// <summary>
        /// Helper method to recursively delete template bodies and their children
        /// </summary>
        private async Task DeleteTemplateBodyRecursive(TemplateDbShim context, SECSMessageTemplateBody body)
        {
            // First, delete all children recursively
            var children = await context.SECSMessageTemplateBodies
                .Where(b => b.ParentId == body.Id)
                .ToListAsync();

            // Each child's own children are handled before the child itself, so the deepest rows
            // are marked first and every parent is marked after its descendants.
            foreach (var child in children)
            {
                // One query runs per body visited, so a tree of n bodies costs n queries. A body
                // with no children ends the recursion at once.
                await DeleteTemplateBodyRecursive(context, child);
            }

            // Then delete the current body
            context.SECSMessageTemplateBodies.Remove(body);
        }
    }
}
