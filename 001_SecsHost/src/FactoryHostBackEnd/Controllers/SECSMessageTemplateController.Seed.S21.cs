/*
 * Seeds the template store with the message templates for the stream held in S21Stream. It first
 * deletes any templates already stored with that stream number, passing their bodies to
 * DeleteTemplateBodyRecursive, and saves. It then builds nineteen templates, F0 through F18, using
 * four static builders, stamps each body with its template's name, and adds and saves them.
 * Finally it calls WireListParentIds and saves again. On success it returns a result holding the
 * template count; on an exception it returns the message, any inner message and the full exception
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Controllers
{
    public partial class SECSMessageTemplateController
    {
        // Adds S21 (item transfer) templates.
        public async Task<object> InitializeS21Templates(TemplateDbShim context)
        {
            // Any exception from the query, the deletes, the builders or any of the three saves is
            // caught below and turned into an error result instead of being rethrown.
            try
            {
                // Remove any prior S21 templates so re-running is idempotent.
                var existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S21Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // With no stored S21 templates, both the removal and its save are skipped.
                if (existingTemplates.Any())
                {
                    foreach (var template in existingTemplates)
                    {
                        // A null or empty Value is skipped; header-only templates such as F0 and
                        // F9 have no bodies.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (var body in template.Value)
                            {
                                // Each top-level body is deleted one at a time, and each delete is
                                // awaited before the next starts; the template rows themselves are
                                // removed only after all their bodies.
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    // The removal is saved before any new template is added, so old and new rows
                    // with the same names are never pending together.
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    await context.SaveChangesAsync();
                }

                // Templates are added to the context in the order they are listed here.
                var templates = new List<SECSMessageTemplate>();

                // -- S21F0 — header only -------------------------------------
                templates.Add(S21HeaderOnly("S21F0", 0));

                // -- Simple-list field-with-children pairs -------------------
                // F(odd request) -> F(odd+1) reply, each a flat L:n of items.
                templates.Add(S21ListWithChildren("S21F1", 1,
                    ("ITEMTYPE (Item type: A)",            GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMID (Item ID: A)",                GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMLENGTH (Item length: U4)",       GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMVERSION (Item version: A)",      GarnoNex.Secs.Values.SecsValueType.A)));

                // F2, F4, F14 and F18 are built from the same ITEMACK/ITEMERROR pair.
                templates.Add(S21ListWithChildren("S21F2", 2,
                    ("ITEMACK (Item acknowledge: B:1)",    GarnoNex.Secs.Values.SecsValueType.B),
                    ("ITEMERROR (Item error code: U4)",    GarnoNex.Secs.Values.SecsValueType.U4)));

                // A complex list gets a single L body; its nested layout exists only in the label
                // text, and it has no child bodies.
                templates.Add(S21ComplexList("S21F3", 3,
                    "Item Send (ITEMTYPE ITEMID ITEMLENGTH ITEMVERSION + L:n ITEMPART timestamps/data)"));

                templates.Add(S21ListWithChildren("S21F4", 4,
                    ("ITEMACK (Item acknowledge: B:1)",    GarnoNex.Secs.Values.SecsValueType.B),
                    ("ITEMERROR (Item error code: U4)",    GarnoNex.Secs.Values.SecsValueType.U4)));

                templates.Add(S21ListWithChildren("S21F5", 5,
                    ("ITEMTYPE (Item type: A)",            GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMID (Item ID: A)",                GarnoNex.Secs.Values.SecsValueType.A)));

                templates.Add(S21ComplexList("S21F6", 6,
                    "Item Data (ITEMACK ITEMERROR ITEMTYPE ITEMID ITEMLENGTH ITEMVERSION + L:n ITEMPART list)"));

                // F7 holds one A item at position 0 with no wrapping list.
                templates.Add(S21SingleField("S21F7", 7,
                    "ITEMTYPE (Item type: A)", GarnoNex.Secs.Values.SecsValueType.A));

                templates.Add(S21ComplexList("S21F8", 8,
                    "Item Type List Results (ITEMACK ITEMERROR ITEMTYPE + L:n ITEMID/ITEMLENGTH/ITEMVERSION)"));

                // F9 has no body, the same as F0.
                templates.Add(S21HeaderOnly("S21F9", 9));

                templates.Add(S21ComplexList("S21F10", 10,
                    "Supported Item Type List Results (ITEMACK ITEMERROR + L:n ITEMTYPE list)"));

                templates.Add(S21ComplexList("S21F11", 11,
                    "Item Delete (ITEMTYPE + L:n ITEMID list)"));

                templates.Add(S21ComplexList("S21F12", 12,
                    "Item Delete Ack (ITEMACK ITEMTYPE + L:n ITEMID/ITEMLENGTH/ITEMERROR triplets)"));

                templates.Add(S21ListWithChildren("S21F13", 13,
                    ("ITEMTYPE (Item type: A)",            GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMID (Item ID: A)",                GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMLENGTH (Item length: U4)",       GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMVERSION (Item version: A)",      GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMPARTCOUNT (Item part count: U4)",GarnoNex.Secs.Values.SecsValueType.U4)));

                templates.Add(S21ListWithChildren("S21F14", 14,
                    ("ITEMACK (Item acknowledge: B:1)",    GarnoNex.Secs.Values.SecsValueType.B),
                    ("ITEMERROR (Item error code: U4)",    GarnoNex.Secs.Values.SecsValueType.U4)));

                templates.Add(S21ListWithChildren("S21F15", 15,
                    ("ITEMTYPE (Item type: A)",            GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMID (Item ID: A)",                GarnoNex.Secs.Values.SecsValueType.A)));

                // F16 has seven children, which take positions 1 to 7.
                templates.Add(S21ListWithChildren("S21F16", 16,
                    ("ITEMACK (Item acknowledge: B:1)",    GarnoNex.Secs.Values.SecsValueType.B),
                    ("ITEMERROR (Item error code: U4)",    GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMTYPE (Item type: A)",            GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMID (Item ID: A)",                GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMLENGTH (Item length: U4)",       GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMVERSION (Item version: A)",      GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMPARTCOUNT (Item part count: U4)",GarnoNex.Secs.Values.SecsValueType.U4)));

                // F17 has eight children, which take positions 1 to 8; the last one, ITEMPART, is
                // typed B.
                templates.Add(S21ListWithChildren("S21F17", 17,
                    ("ITEMTYPE (Item type: A)",            GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMID (Item ID: A)",                GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMLENGTH (Item length: U4)",       GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMVERSION (Item version: A)",      GarnoNex.Secs.Values.SecsValueType.A),
                    ("ITEMINDEX (Item part index: U4)",    GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMPARTCOUNT (Item part count: U4)",GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMPARTLENGTH (Item part length: U4)", GarnoNex.Secs.Values.SecsValueType.U4),
                    ("ITEMPART (Item part data: B)",       GarnoNex.Secs.Values.SecsValueType.B)));

                templates.Add(S21ListWithChildren("S21F18", 18,
                    ("ITEMACK (Item acknowledge: B:1)",    GarnoNex.Secs.Values.SecsValueType.B),
                    ("ITEMERROR (Item error code: U4)",    GarnoNex.Secs.Values.SecsValueType.U4)));

                // Stamp the template name on each body.
                foreach (var template in templates)
                    foreach (var body in template.Value)
                        body.SECSMessageTemplateName = template.Name;

                // Bodies are reached only through each template's Value list, so adding the
                // templates brings their bodies along.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // WireListParentIds runs only after the first save has stored the new rows, and
                // the second save persists whatever it changes.
                WireListParentIds(templates);
                await context.SaveChangesAsync();

                // The count is the number of templates built in this call, which is nineteen, not
                // the number of rows deleted.
                return Ok(new
                {
                    message = "S21 templates initialized successfully",
                    templates = templates.Count
                });
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is appended, joined with " | Inner: ".
                var errorMessage = ex.Message;
                if (ex.InnerException != null)
                    errorMessage += " | Inner: " + ex.InnerException.Message;

                // The error result also carries ex.ToString(), which contains the full stack trace
                // text.
                return BadRequest(new
                {
                    message = "Error initializing S21 templates",
                    error = errorMessage,
                    stackTrace = ex.ToString()
                });
            }
        }

        // -- Builders --------------------------------------------------------

        private static SECSMessageTemplate S21HeaderOnly(string name, byte function)
        {
            // Value is an empty list rather than null, so the name-stamping loop and the Any()
            // check can both handle it.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S21Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>()
            };
        }

        private static SECSMessageTemplate S21SingleField(string name, byte function, string label, GarnoNex.Secs.Values.SecsValueType dataType)
        {
            // The single body sits at position 0 as a bare item with the given type and label.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S21Stream,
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
        /// This builder always gives exactly one body, of type L, at position 0.
        /// </summary>
        private static SECSMessageTemplate S21ComplexList(string name, byte function, string label)
        {
            // Just an L:n root body.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S21Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
                {
                    new SECSMessageTemplateBody
                    {
                        OrderPosition = 0,
                        DataType = GarnoNex.Secs.Values.SecsValueType.L,
                        Label = label
                    }
                }
            };
        }

        /// <summary>
        /// The children arrive as a params tuple array; calling it with none still gives a template
        /// that holds only the root list.
        /// </summary>
        private static SECSMessageTemplate S21ListWithChildren(
            string name, byte function,
            params (string Label, GarnoNex.Secs.Values.SecsValueType DataType)[] children)
        {
            var body = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // The root label is built from the template name, so F2's root is labelled
                    // "S21F2_RootList".
                    OrderPosition = 0,
                    DataType = GarnoNex.Secs.Values.SecsValueType.L,
                    Label = name + "_RootList"
                }
            };

            // Each child is placed at index plus one, so the root keeps position 0. For F2,
            // ITEMACK goes to 1 and ITEMERROR to 2.
            for (int i = 0; i < children.Length; i++)
            {
                body.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].DataType,
                    Label = children[i].Label
                });
            }

            // Value holds the root and its children as one flat list; nothing here links the
            // children to the root.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S21Stream,
                FunctionNumber = function,
                Value = body
            };
        }
    }
}
