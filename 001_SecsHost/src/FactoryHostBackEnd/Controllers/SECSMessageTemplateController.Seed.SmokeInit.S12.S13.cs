using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarnoNex.Secs.Values;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Controllers
{
    /// <summary>
    /// Provides API endpoints for managing SECS message templates, including initialization of
    /// stream-specific template sets (e.g. S12 and S13). These endpoints allow seeding or
    /// refreshing the database with standard SECS message structures.
    /// </summary>
    public partial class SECSMessageTemplateController
    {
        // ── S12 stream constants ──────────────────────────────────────────
        private const byte S12Stream = 12;

        // ── S13 stream constants ──────────────────────────────────────────
        private const byte S13Stream = 13;

        // ── S15 stream constants ──────────────────────────────────────────
        private const byte S15Stream = 15;

        // ── S16 stream constants ──────────────────────────────────────────
        private const byte S16Stream = 16;

        // ── S17 stream constants ──────────────────────────────────────────
        private const byte S17Stream = 17;

        // ── S18 stream constants ──────────────────────────────────────────
        private const byte S18Stream = 18;

        // ── S19 stream constants ──────────────────────────────────────────
        private const byte S19Stream = 19;

        // ── S20 stream constants ──────────────────────────────────────────
        private const byte S20Stream = 20;

        // ── S21 stream constants ──────────────────────────────────────────
        private const byte S21Stream = 21;

        // ── S6 stream constants ───────────────────────────────────────────
        private const byte S6Stream = 6;

        // ── S7 stream constants ───────────────────────────────────────────
        private const byte S7Stream = 7;

        // ── S8 stream constants ───────────────────────────────────────────
        private const byte S8Stream = 8;

        private readonly ISECSMessageTemplateService _secsMessageTemplateService;

        /// <summary>
        /// Initializes the smoke-init template set used by the local acceptance/export harness.
        /// This deletes the dedicated smoke-init templates first and then recreates a small,
        /// deterministic set of secondary-message templates for validation.
        /// </summary>
        /// <remarks>Only the dedicated smoke-init custom templates are replaced. The generic
        /// production template catalog is left untouched.</remarks>
        /// <param name="context">The database context to use for template seeding.</param>
        /// <returns>Status of the smoke-init seeding operation.</returns>
        /// <response code="200">Smoke-init templates created successfully.</response>
        /// <response code="400">Error creating templates.</response>
        /// <response code="500">Internal server error.</response>
        public async Task<object> InitializeSmokeInitTemplates(TemplateDbShim context)
        {
            try
            {
                // Templates are matched by Name only, so any template whose name is not in
                // SmokeInitTemplateNames survives this reset, even on the same stream.
                string[] templateNamesToDelete = FactoryHostBackEnd.Helpers.GsrTemplateBuilder.SmokeInitTemplateNames;

                // Value is included so each template's body rows are loaded and can be walked
                // below. Without the Include the body loop would have nothing to visit.
                List<SECSMessageTemplate> existingTemplates = await context.SECSMessageTemplates
                    .Where(t => templateNamesToDelete.Contains(t.Name))
                    .Include(t => t.Value)
                    .ToListAsync();

                // Every body row goes through DeleteTemplateBodyRecursive before the template rows
                // are removed, so nested body rows are handled before their owner is deleted.
                foreach (SECSMessageTemplate? template in existingTemplates)
                {
                    // A template with a null Value is skipped rather than walked.
                    if (template.Value != null)
                    {
                        foreach (SECSMessageTemplateBody? body in template.Value)
                        {
                            await DeleteTemplateBodyRecursive(context, body);
                        }
                    }
                }
                // The save is skipped when nothing matched, so a first run costs no extra round
                // trip.
                if (existingTemplates.Count > 0)
                {
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // Deletions are committed here, before the new set is added. If the later add
                    // fails, the old smoke-init templates are already gone and the response is a
                    // 400.
                    await context.SaveChangesAsync();
                }

                // Materialised once so the same instances get their body names set, are added, and
                // are counted and named in the response.
                List<SECSMessageTemplate> templates = FactoryHostBackEnd.Helpers.GsrTemplateBuilder.CreateAllTemplates().ToList();
                foreach (SECSMessageTemplate template in templates)
                {
                    foreach (SECSMessageTemplateBody body in template.Value)
                    {
                        // Each body row is tied to its template by name, so this must run before
                        // AddRangeAsync. A template created with a null Value would throw here.
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                // Unlike the S12 and S13 initializers, no WireListParentIds pass follows, so a
                // single save persists the whole set.
                await context.SECSMessageTemplates.AddRangeAsync(templates);
                await context.SaveChangesAsync();

                // The response lists the created names in the order CreateAllTemplates produced
                // them.
                return Ok(new
                {
                    Message = "Smoke-init custom message templates initialized successfully",
                    TemplatesCreated = templates.Count,
                    Templates = templates.Select(t => t.Name).ToArray()
                });
            }
            catch (Exception ex)
            {
                // Only the first inner exception's message is appended. Deeper causes appear only
                // in the full ToString text.
                string exceptionMessage = ex.Message;
                if (ex.InnerException is not null)
                {
                    exceptionMessage += $" | Inner: {ex.InnerException.Message}";
                }
                // Any exception from the delete, build or save steps becomes a 400 that includes
                // the full exception text with its stack trace.
                return BadRequest(new
                {
                    Message = "Error initializing smoke-init templates",
                    Error = exceptionMessage,
                    StackTrace = ex.ToString()
                });
            }
        }

        // =================================================================
        // S12: Map Data
        // =================================================================

        /// <summary>
        /// Initializes a complete set of SECS message templates for S12 (Map Data)
        /// messages (S12F0–S12F19) and seeds them into the database.
        /// </summary>
        /// <remarks>
        /// The initialize method removes any existing S12 templates from the database before
        /// creating new templates. This ensures a clean state with consistent template configurations.
        /// Each template represents a specific SECS function with its associated label and data type.
        /// </remarks>
        /// <param name="context">The database context to use for template seeding.</param>
        /// <returns>Status of the template seeding operation.</returns>
        /// <response code="200">Templates created successfully.</response>
        /// <response code="400">Error creating templates.</response>
        /// <response code="500">Internal server error.</response>
        public async Task<object> InitializeS12Templates(TemplateDbShim context)
        {
            try
            {
                // Matching is by stream number, so every stream-12 template is removed, including
                // any that are not in the list below.
                List<SECSMessageTemplate> existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S12Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // With no existing rows, both the delete walk and the extra save are skipped.
                if (existingTemplates.Any())
                {
                    foreach (SECSMessageTemplate? template in existingTemplates)
                    {
                        // Templates with a null or empty body list have no rows to walk and go
                        // straight to RemoveRange.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (SECSMessageTemplateBody? body in template.Value)
                            {
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }
                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // Old S12 rows are committed as deleted before the new ones are added, so a
                    // failure later leaves stream 12 empty.
                    await context.SaveChangesAsync();
                }

                // Name and function byte are passed separately and nothing checks that they agree.
                // For example, "S12F7" must be paired with 7. The list holds 20 entries, F0
                // through F19, and TemplatesCreated reports that count.
                List<SECSMessageTemplate> templates = new()
                {
                    // ──────────────────────────────────────────────────────
                    // S12F0 – Abort (empty body)
                    // ──────────────────────────────────────────────────────
                    S12HeaderOnly("S12F0", 0),

                    // ──────────────────────────────────────────────────────
                    // S12F1 – Map Set-up Data Send
                    //   L:15 (MID IDTYP FNLOC FFROT ORLOC RPSEL + REFP list + map geometry)
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F1", 1,
                        "Map Set-up Data Send (L:15 MID IDTYP FNLOC FFROT ORLOC RPSEL + REFP list + map geometry)"),

                    // ──────────────────────────────────────────────────────
                    // S12F2 – Set-up Data Acknowledge
                    //   B:1 SDACK
                    // ──────────────────────────────────────────────────────
                    S12SingleField("S12F2", 2,
                        "SDACK (Set-up Data Acknowledge: B:1)", SecsValueType.SecsU1),

                    // ──────────────────────────────────────────────────────
                    // S12F3 – Map Set-up Data (alternative structure)
                    //   L:9 (MID IDTYP MAPFT FNLOC FFROT ORLOC PRAXI BCEQU NULBC)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F3", 3,
                        ("MID (Material ID: A)", SecsValueType.SecsAscii),
                        ("IDTYP (ID Type: B:1)", SecsValueType.SecsU1),
                        ("MAPFT (Map Format: B:1)", SecsValueType.SecsU1),
                        ("FNLOC (Film Location: A)", SecsValueType.SecsAscii),
                        ("FFROT (Film Frame Rotation: A)", SecsValueType.SecsAscii),
                        ("ORLOC (Origin Location: A)", SecsValueType.SecsAscii),
                        ("PRAXI (Process Axis: A)", SecsValueType.SecsAscii),
                        ("BCEQU (Bin Code Equivalence: B:1)", SecsValueType.SecsU1),
                        ("NULBC (Null Bin Code: B:1)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S12F4 – Map Set-up Data (original)
                    //   L:15 (MID IDTYP FNLOC ORLOC RPSEL + REFP list + map geometry + MLCL)
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F4", 4,
                        "Map Set-up Data (L:15 MID IDTYP FNLOC ORLOC RPSEL + REFP list + map geometry + MLCL)"),

                    // ──────────────────────────────────────────────────────
                    // S12F5
                    //   L:4 (MID IDTYP MAPFT MLCL)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F5", 5,
                        ("MID (Material ID: A)", SecsValueType.SecsAscii),
                        ("IDTYP (ID Type: B:1)", SecsValueType.SecsU1),
                        ("MAPFT (Map Format: B:1)", SecsValueType.SecsU1),
                        ("MLCL (Map Length: U4)", SecsValueType.SecsU4)),

                    // ──────────────────────────────────────────────────────
                    // S12F6 – Map Transmit Grant
                    //   B:1 GRNT1
                    // ──────────────────────────────────────────────────────
                    S12SingleField("S12F6", 6,
                        "GRNT1 (Map Transmit Grant: B:1)", SecsValueType.SecsU1),

                    // ──────────────────────────────────────────────────────
                    // S12F7 – Map Data Send Type 1
                    //   L:3 (MID IDTYP L:n row L:2 RSINF BINLT pairs)
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F7", 7,
                        "Map Data Send Type 1 (L:3 MID IDTYP + L:n row L:2 RSINF BINLT pairs)"),

                    // ──────────────────────────────────────────────────────
                    // S12F8 – Map Data Acknowledge
                    //   B:1 MDACK
                    // ──────────────────────────────────────────────────────
                    S12SingleField("S12F8", 8,
                        "MDACK (Map Data Acknowledge: B:1)", SecsValueType.SecsU1),

                    // ──────────────────────────────────────────────────────
                    // S12F9 – Map Data Send Type 2
                    //   L:4 (MID IDTYP STRPx STRPy + BINLT data)
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F9", 9,
                        "Map Data Send Type 2 (L:4 MID IDTYP STRPx STRPy + BINLT data)"),

                    // ──────────────────────────────────────────────────────
                    // S12F10 – Map Data Acknowledge
                    //   B:1 MDACK
                    // ──────────────────────────────────────────────────────
                    S12SingleField("S12F10", 10,
                        "MDACK (Map Data Acknowledge: B:1)", SecsValueType.SecsU1),

                    // ──────────────────────────────────────────────────────
                    // S12F11 – Map Data Send Type 3
                    //   L:3 (MID IDTYP L:(L:2 XYPOS BINLT)+) – XY position variant
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F11", 11,
                        "Map Data Send Type 3 (L:3 MID IDTYP + L:n L:2 XYPOS BINLT pairs)"),

                    // ──────────────────────────────────────────────────────
                    // S12F12 – Map Data Acknowledge
                    //   B:1 MDACK
                    // ──────────────────────────────────────────────────────
                    S12SingleField("S12F12", 12,
                        "MDACK (Map Data Acknowledge: B:1)", SecsValueType.SecsU1),

                    // ──────────────────────────────────────────────────────
                    // S12F13 – Map Data Type 2 Request
                    //   L:2 (MID IDTYP)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F13", 13,
                        ("MID (Material ID: A)", SecsValueType.SecsAscii),
                        ("IDTYP (ID Type: B:1)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S12F14 – Map Data Type 1
                    //   L:3 (MID IDTYP L:n row L:2 RSINF BINLT data)
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F14", 14,
                        "Map Data Type 1 (L:3 MID IDTYP + L:n row L:2 RSINF BINLT data)"),

                    // ──────────────────────────────────────────────────────
                    // S12F15 – Map Data Type 3 Request
                    //   L:2 (MID IDTYP)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F15", 15,
                        ("MID (Material ID: A)", SecsValueType.SecsAscii),
                        ("IDTYP (ID Type: B:1)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S12F16 – Map Data Type 4 Request
                    //   L:4 (MID IDTYP STRP BINLT)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F16", 16,
                        ("MID (Material ID: A)", SecsValueType.SecsAscii),
                        ("IDTYP (ID Type: B:1)", SecsValueType.SecsU1),
                        ("STRP (Strip position: A)", SecsValueType.SecsAscii),
                        ("BINLT (Bin list: B)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S12F17 – Map Data Request
                    //   L:3 (MID IDTYP SDBIN)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F17", 17,
                        ("MID (Material ID: A)", SecsValueType.SecsAscii),
                        ("IDTYP (ID Type: B:1)", SecsValueType.SecsU1),
                        ("SDBIN (Single die bin: B:1)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S12F18 – Map Data Type 3 (XY Position)
                    //   L:3 (MID IDTYP L:(L:2 XYPOS BINLT)+)
                    // ──────────────────────────────────────────────────────
                    S12ComplexList("S12F18", 18,
                        "Map Data Type 3 (L:3 MID IDTYP + L:n L:2 XYPOS BINLT data)"),

                    // ──────────────────────────────────────────────────────
                    // S12F19 – Map Digital Data Error Report
                    //   L:2 (MAPER DATLC)
                    // ──────────────────────────────────────────────────────
                    S12ListWithChildren("S12F19", 19,
                        ("MAPER (Map error: B:1)", SecsValueType.SecsU1),
                        ("DATLC (Data location: A)", SecsValueType.SecsAscii))
                };

                // Each body row is stamped with its template's name before the add. Header-only
                // templates have an empty list, so the inner loop simply does nothing.
                foreach (SECSMessageTemplate? template in templates)
                {
                    foreach (SECSMessageTemplateBody? body in template.Value)
                    {
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                await context.SECSMessageTemplates.AddRangeAsync(templates);
                // The first save persists templates and bodies. WireListParentIds runs only after
                // it, on the same tracked objects.
                await context.SaveChangesAsync();
                WireListParentIds(templates);
                // A second save is needed because anything WireListParentIds changes after the
                // first save is not yet stored.
                await context.SaveChangesAsync();

                // Only a count is returned here, not the template names as in the smoke-init
                // response.
                return Ok(new
                {
                    Message = "S12 templates initialized successfully",
                    TemplatesCreated = templates.Count
                });
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is folded into the message.
                string exceptionMessage = ex.Message;
                if (ex.InnerException is not null)
                {
                    exceptionMessage += $" | Inner: {ex.InnerException.Message}";
                }
                // Every exception, including a database error, is reported as a 400 with the stack
                // trace in the body.
                return BadRequest(new
                {
                    Message = "Error initializing S12 templates",
                    Error = exceptionMessage,
                    StackTrace = ex.ToString()
                });
            }
        }

        // ── S12 helper builders ──────────────────────────────────────────

        /// <summary>Template with no body (e.g. S12F0 Abort).</summary>
        private static SECSMessageTemplate S12HeaderOnly(string name, byte function) => new()
        {
            Name = name,
            StreamNumber = S12Stream,
            FunctionNumber = function,
            Value = new List<SECSMessageTemplateBody>()
        };

        /// <summary>Template with a single data field (e.g. S12F2 SDACK).</summary>
        private static SECSMessageTemplate S12SingleField(string name, byte function,
            string label, SecsValueType dataType) => new()
            {
                Name = name,
                StreamNumber = S12Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
            {
                new() { OrderPosition = 0, DataType = dataType, Label = label }
            }
            };

        /// <summary>Template whose root is a list (e.g. S12F1 map set-up data send).</summary>
        private static SECSMessageTemplate S12ComplexList(string name, byte function,
            string label) => new()
            {
                Name = name,
                StreamNumber = S12Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
            {
                // Root list node – OrderPosition 0
                new() { OrderPosition = 0, DataType = SecsValueType.SecsList, Label = label }
            }
            };

        /// <summary>
        /// Template whose root structure is a list containing leaf children
        /// (e.g. S12F13 request: list &gt; [MID, IDTYP]).
        /// </summary>
        private static SECSMessageTemplate S12ListWithChildren(string name, byte function,
            params (string label, SecsValueType type)[] children)
        {
            // The root list node always takes OrderPosition 0 and a synthetic label built from the
            // template name. For "S12F13" the label is "S12F13_RootList".
            List<SECSMessageTemplateBody> body = new()
            {
                new() { OrderPosition = 0, DataType = SecsValueType.SecsList, Label = $"{name}_RootList" }
            };

            // Children follow the root at positions 1 through n. S12F13 with two children yields
            // positions 0, 1 and 2. With no children, only the root node is produced.
            for (int i = 0; i < children.Length; i++)
            {
                // Children are added as flat siblings of the root in the same body list. No parent
                // link is set here.
                body.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].type,
                    Label = children[i].label
                });
            }

            // The stream is always S12Stream, whatever the name says.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S12Stream,
                FunctionNumber = function,
                Value = body
            };
        }

        // =================================================================
        // S13: Table I/O
        // =================================================================

        /// <summary>
        /// Initializes a complete set of SECS message templates for S13 (Table I/O) messages
        /// and seeds them into the database.
        /// </summary>
        /// <remarks>
        /// The initialize method removes any existing S13 templates from the database before
        /// creating new templates. This ensures a clean state with consistent template configurations.
        /// Templates are organized by function number (e.g., S13F0, S13F1, etc.) and contain
        /// the appropriate header and body configurations.
        /// </remarks>
        /// <param name="context">The database context to use for template seeding.</param>
        /// <returns>Status of the template seeding operation.</returns>
        /// <response code="200">Templates created successfully.</response>
        /// <response code="400">Error creating templates.</response>
        /// <response code="500">Internal server error.</response>
        public async Task<object> InitializeS13Templates(TemplateDbShim context)
        {
            try
            {
                // Clean up existing S13 templates, including nested body rows
                List<SECSMessageTemplate> existingTemplates = await context.SECSMessageTemplates
                    .Where(t => t.StreamNumber == S13Stream)
                    .Include(t => t.Value)
                    .ToListAsync();

                // With no stream-13 rows, the delete walk and its save are skipped.
                if (existingTemplates.Any())
                {
                    foreach (SECSMessageTemplate? template in existingTemplates)
                    {
                        // Null or empty body lists are not walked, and the template row is still
                        // removed below.
                        if (template.Value != null && template.Value.Any())
                        {
                            foreach (SECSMessageTemplateBody? body in template.Value)
                            {
                                await DeleteTemplateBodyRecursive(context, body);
                            }
                        }
                    }

                    context.SECSMessageTemplates.RemoveRange(existingTemplates);
                    // This save commits the stream-13 deletions before the new set is built, so a
                    // later failure leaves the stream empty.
                    await context.SaveChangesAsync();
                }

                // There are 17 entries, F0 through F16. Each function byte must match the number
                // in its name, because nothing checks the pair. The FILDAT entry in S13F6 is a
                // list-typed child that gets no children of its own.
                List<SECSMessageTemplate> templates = new()
                {
                    // ──────────────────────────────────────────────────────
                    // S13F0 – Abort
                    // ──────────────────────────────────────────────────────
                    S13HeaderOnly("S13F0", 0),

                    // ──────────────────────────────────────────────────────
                    // S13F1 – Send Data Set
                    //   L:v DSNAME (list of data set names)
                    // ──────────────────────────────────────────────────────
                    S13ComplexList("S13F1", 1,
                        "Send Data Set Send (L:n DSNAME list)"),

                    // ──────────────────────────────────────────────────────
                    // S13F2 – Send Data Set Ack
                    //   L:2 (DSNAME ACKC13)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F2", 2,
                        ("DSNAME (Data set name: A)", SecsValueType.SecsAscii),
                        ("ACKC13 (Acknowledge Code: B:1)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S13F3 – Open Data Set Request
                    //   L:3 (HANDLE DSNAME CKPNT)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F3", 3,
                        ("HANDLE (Data set handle: A)", SecsValueType.SecsAscii),
                        ("DSNAME (Data set name: A)", SecsValueType.SecsAscii),
                        ("CKPNT (Checkpoint: U4)", SecsValueType.SecsU4)),

                    // ──────────────────────────────────────────────────────
                    // S13F4 – Open Data Set Ack
                    //   L:5 (HANDLE DSNAME ACKC13 RTYPE RECLEN)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F4", 4,
                        ("HANDLE (Data set handle: A)", SecsValueType.SecsAscii),
                        ("DSNAME (Data set name: A)", SecsValueType.SecsAscii),
                        ("ACKC13 (Acknowledge Code: B:1)", SecsValueType.SecsU1),
                        ("RTYPE (Record type: A)", SecsValueType.SecsAscii),
                        ("RECLEN (Record length: U4)", SecsValueType.SecsU4)),

                    // ──────────────────────────────────────────────────────
                    // S13F5 – Read Data Set Request
                    //   L:2 (HANDLE READLN)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F5", 5,
                        ("HANDLE (Data set handle: A)", SecsValueType.SecsAscii),
                        ("READLN (Read length: U4)", SecsValueType.SecsU4)),

                    // ──────────────────────────────────────────────────────
                    // S13F6 – Read Data Set Ack
                    //   L:4 (HANDLE ACKC13 CKPNT FILDAT)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F6", 6,
                        ("HANDLE (Data set handle: A)", SecsValueType.SecsAscii),
                        ("ACKC13 (Acknowledge Code: B:1)", SecsValueType.SecsU1),
                        ("CKPNT (Checkpoint: U4)", SecsValueType.SecsU4),
                        ("FILDAT List (L:n file data segments: A)", SecsValueType.SecsList)),

                    // ──────────────────────────────────────────────────────
                    // S13F7 – Close Data Set Request
                    //   L:v HANDLE (list of handles)
                    // ──────────────────────────────────────────────────────
                    S13ComplexList("S13F7", 7,
                        "Close Data Set Send (L:n HANDLE list)"),

                    // ──────────────────────────────────────────────────────
                    // S13F8 – Close Data Set Ack
                    //   L:2 (HANDLE ACKC13)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F8", 8,
                        ("HANDLE (Data set handle: A)", SecsValueType.SecsAscii),
                        ("ACKC13 (Acknowledge Code: B:1)", SecsValueType.SecsU1)),

                    // ──────────────────────────────────────────────────────
                    // S13F9 – Cancel Data Set Send Request
                    // ──────────────────────────────────────────────────────
                    S13HeaderOnly("S13F9", 9),

                    // ──────────────────────────────────────────────────────
                    // S13F10 – Cancel Data Set Send Ack
                    // ──────────────────────────────────────────────────────
                    S13HeaderOnly("S13F10", 10),

                    // ──────────────────────────────────────────────────────
                    // S13F11 – Data Send Request
                    //   L:3 (DATAID OBJSPEC DATALENGTH)
                    // ──────────────────────────────────────────────────────
                    S13ListWithChildren("S13F11", 11,
                        ("DATAID (Data identifier: U4)", SecsValueType.SecsU4),
                        ("OBJSPEC (Object specifier: A)", SecsValueType.SecsAscii),
                        ("DATALENGTH (Data length: U4)", SecsValueType.SecsU4)),

                    // ──────────────────────────────────────────────────────
                    // S13F12 – Data Send Ack
                    //   B:1 GRANT
                    // ──────────────────────────────────────────────────────
                    S13SingleField("S13F12", 12,
                        "GRANT (Grant Code: B:1)", SecsValueType.SecsU1),

                    // ──────────────────────────────────────────────────────
                    // S13F13 – Table Data Send
                    //   DATAID OBJSPEC TBLTYP TBLID TBLCMD + attributes + columns + rows
                    // ──────────────────────────────────────────────────────
                    S13ComplexList("S13F13", 13,
                        "Table Data Send (DATAID OBJSPEC TBLTYP TBLID TBLCMD + attributes + columns + rows)"),

                    // ──────────────────────────────────────────────────────
                    // S13F14 – Table Data Ack
                    //   TBLACK + L:n (L:2 ERRCODE ERRTEXT)
                    // ──────────────────────────────────────────────────────
                    S13ComplexList("S13F14", 14,
                        "Table Data Ack (TBLACK + L:n ERRCODE ERRTEXT pairs)"),

                    // ──────────────────────────────────────────────────────
                    // S13F15 – Table Data Request
                    //   DATAID OBJSPEC TBLTYP TBLID TBLCMD + COLHDR + TBLELT
                    // ──────────────────────────────────────────────────────
                    S13ComplexList("S13F15", 15,
                        "Table Data Request (DATAID OBJSPEC TBLTYP TBLID TBLCMD + COLHDR + TBLELT)"),

                    // ──────────────────────────────────────────────────────
                    // S13F16 – Table Data
                    //   TBLTYP TBLID + attributes + columns + rows + TBLACK/errors
                    // ──────────────────────────────────────────────────────
                    S13ComplexList("S13F16", 16,
                        "Table Data (TBLTYP TBLID + attributes + columns + rows + TBLACK/errors)")
                };

                foreach (SECSMessageTemplate? template in templates)
                {
                    foreach (SECSMessageTemplateBody? body in template.Value)
                    {
                        // Body rows link to their template by name, so this runs before the add.
                        // F0, F9 and F10 have empty body lists and are skipped naturally.
                        body.SECSMessageTemplateName = template.Name;
                    }
                }

                await context.SECSMessageTemplates.AddRangeAsync(templates);
                // WireListParentIds runs only after this first save, on the entities it has just
                // stored.
                await context.SaveChangesAsync();
                WireListParentIds(templates);
                // This persists whatever WireListParentIds changed after the first save.
                await context.SaveChangesAsync();

                return Ok(new
                {
                    Message = "S13 templates initialized successfully",
                    TemplatesCreated = templates.Count
                });
            }
            catch (Exception ex)
            {
                // Only the first inner exception's message is appended to the error text.
                string exceptionMessage = ex.Message;
                if (ex.InnerException is not null)
                {
                    exceptionMessage += $" | Inner: {ex.InnerException.Message}";
                }
                // Every exception maps to a 400, and the full exception text with its stack trace
                // is returned to the caller.
                return BadRequest(new
                {
                    Message = "Error initializing S13 templates",
                    Error = exceptionMessage,
                    StackTrace = ex.ToString()
                });
            }
        }

        // ── S13 helper builders ──────────────────────────────────────────

        /// <summary>Template with no body (e.g. S13F0 abort).</summary>
        private static SECSMessageTemplate S13HeaderOnly(string name, byte function) => new()
        {
            Name = name,
            StreamNumber = S13Stream,
            FunctionNumber = function,
            Value = new List<SECSMessageTemplateBody>()
        };

        /// <summary>Template with a single data field (e.g. S13F12 grant code).</summary>
        private static SECSMessageTemplate S13SingleField(string name, byte function,
            string label, SecsValueType dataType) => new()
            {
                Name = name,
                StreamNumber = S13Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
            {
                new() { OrderPosition = 0, DataType = dataType, Label = label }
            }
            };

        /// <summary>Template whose root is a list (e.g. send data set, table data send).</summary>
        private static SECSMessageTemplate S13ComplexList(string name, byte function,
            string label) => new()
            {
                Name = name,
                StreamNumber = S13Stream,
                FunctionNumber = function,
                Value = new List<SECSMessageTemplateBody>
            {
                // Root list node – OrderPosition 0
                new() { OrderPosition = 0, DataType = SecsValueType.SecsList, Label = label }
            }
            };

        /// <summary>
        /// Template whose root structure is a list containing leaf children
        /// (e.g. Open Data Set request: list &gt; [HANDLE, DSNAME, CKPNT]).
        /// </summary>
        private static SECSMessageTemplate S13ListWithChildren(string name, byte function,
            params (string label, SecsValueType type)[] children)
        {
            // The root list is always at OrderPosition 0 with the label "{name}_RootList", for
            // example "S13F4_RootList".
            List<SECSMessageTemplateBody> body = new()
            {
                new() { OrderPosition = 0, DataType = SecsValueType.SecsList, Label = $"{name}_RootList" }
            };

            // Child positions start at 1. S13F4's five fields land at positions 1 to 5 after the
            // root.
            for (int i = 0; i < children.Length; i++)
            {
                // Each child is a flat sibling entry in the body list, and no parent reference is
                // assigned at this point.
                body.Add(new SECSMessageTemplateBody
                {
                    OrderPosition = i + 1,
                    DataType = children[i].type,
                    Label = children[i].label
                });
            }

            // The stream is always S13Stream, independent of the name passed in.
            return new SECSMessageTemplate
            {
                Name = name,
                StreamNumber = S13Stream,
                FunctionNumber = function,
                Value = body
            };
        }
    }
}
