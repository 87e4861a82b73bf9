using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Controllers;

public partial class SECSMessageTemplateController
{
    /// <summary>
    /// Initializes the 20 SECS-II Stream 1 templates: S1F1, S1F2, S1F3, S1F4, S1F11,
    /// S1F12, S1F13, S1F14, S1F15, S1F16, S1F17, S1F18, S1F19, S1F20, S1F21, S1F22, S1F23, S1F24,
    /// S1F25, S1F26. Existing Stream 1 templates and their bodies are removed first.
    /// </summary>
    public async Task<object> InitializeS1Templates(TemplateDbShim context)
    {
        try
        {
            // Include loads the bodies so they can be deleted along with their templates. Only
            // stream 1 rows are touched.
            var existingTemplates = await context.SECSMessageTemplates
                .Where(t => t.StreamNumber == 1)
                .Include(t => t.Value)
                .ToListAsync();

            if (existingTemplates.Any())
            {
                foreach (var template in existingTemplates)
                {
                    if (template.Value != null && template.Value.Any())
                    {
                        foreach (var rootBody in template.Value)
                        {
                            await DeleteTemplateBodyRecursive(context, rootBody);
                        }
                    }
                }
                context.SECSMessageTemplates.RemoveRange(existingTemplates);
                // This save is committed before the inserts, so rows with the same names are added
                // only after the old ones are gone.
                await context.SaveChangesAsync();
            }

            var templates = BuildS1Templates();

            await context.SECSMessageTemplates.AddRangeAsync(templates);
            await context.SaveChangesAsync();

            // This runs between two saves, after the first has given the new rows their keys. A
            // failure from here on leaves the old templates already deleted.
            WireListParentIds(templates);
            await context.SaveChangesAsync();

            return Ok(new { message = "S1 templates initialized successfully", count = templates.Count });
        }
        catch (Exception ex)
        {
            // Any exception is returned as a BadRequest carrying its message rather than
            // propagated.
            return BadRequest(new { message = "Error initializing S1 templates", error = ex.Message });
        }
    }
}
