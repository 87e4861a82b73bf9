/*
 * Builds, in memory, the twenty Stream 1 SECS-II message templates, from S1F1 to S1F26. Each
 * template gets a flat list of SECSMessageTemplateBody items, and their OrderPosition values, 0
 * upward, follow a pre-order walk of the message's item tree: each list comes before the items it
 * holds. Nothing here touches the database. InitializeS1Templates deletes any stored Stream 1
 * templates, adds this list and saves, passes the list to WireListParentIds, and then saves again.
 * No body gets a parent link here; only the order and the labels show which list an item belongs
 * to. The last loop stamps each body with its template's name.
 */
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Controllers;

public partial class SECSMessageTemplateController
{
    /// <summary>Builds the 20 fresh in-memory template trees (not yet persisted).</summary>
    private List<SECSMessageTemplate> BuildS1Templates()
    {
        // Stream 1: Equipment Status.
        var templates = new List<SECSMessageTemplate>();

        // ---- S1F1 - Are You There Request (R -->) ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F1",
            StreamNumber = 1,
            FunctionNumber = 1,
            Value = new List<SECSMessageTemplateBody>(),
        });

        // ---- S1F2 - On Line Data (-->) ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F2",
            StreamNumber = 1,
            FunctionNumber = 2,
            Value = new List<SECSMessageTemplateBody>(),
        });

        // ---- S1F3 - Selected Equipment Status Request ----
        var s1f3Root = new SECSMessageTemplateBody
        {
            OrderPosition = 0,
            DataType = SecsValueType.L,
            Label = "SVID_List (L:n, empty list = all status variables)",
        };
        // S1F3 describes its list with a single U4 child at position 1, which stands for every
        // SVID the list may hold. A request for three variables still maps onto these two bodies,
        // not four.
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F3",
            StreamNumber = 1,
            FunctionNumber = 3,
            Value = new List<SECSMessageTemplateBody>
            {
                s1f3Root,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 1,
                    DataType = SecsValueType.U4,
                    Label = "SVID (Status Variable ID: U4)",
                },
            },
        });

        // ---- S1F4 - Selected Equipment Status Data ----
        var s1f4Root = new SECSMessageTemplateBody
        {
            OrderPosition = 0,
            DataType = SecsValueType.L,
            Label = "SV_Data_List (L:n status variable value pairs)",
        };
        // Position 1 sits between the outer list at 0 and the SVID and SV values at 2 and 3, so
        // the pre-order reads outer list, pair list, then the pair's two items.
        var s1f4Pair = new SECSMessageTemplateBody
        {
            OrderPosition = 1,
            DataType = SecsValueType.L,
            Label = "SVID_SV_Pair (L:2 per variable)",
        };
        // The SV body at position 3 is set to default, so it holds the SecsValueType zero value
        // and not an explicitly chosen format. Any code that reads this body must not rely on its
        // DataType the way it does for the other bodies.
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F4",
            StreamNumber = 1,
            FunctionNumber = 4,
            Value = new List<SECSMessageTemplateBody>
            {
                s1f4Root,
                s1f4Pair,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 2,
                    DataType = SecsValueType.U4,
                    Label = "SVID (Status Variable ID: U4)",
                },
                new SECSMessageTemplateBody
                {
                    OrderPosition = 3,
                    DataType = default, // Runtime-resolved: format per matching S1F11 SV_Namelist entry.
                    Label = "SV (Status Variable value: format per S1F11 namelist)",
                },
            },
        });

        // ---- S1F11 - Status Variable Namelist Request ----
        var s1f11Root = new SECSMessageTemplateBody
        {
            OrderPosition = 0,
            DataType = SecsValueType.L,
            Label = "SVID_List (L:n, empty list = all status variables)",
        };
        // S1F11 has the same two-body shape and labels as S1F3: a list at 0 and one U4 SVID at 1.
        // Only the function number and name tell the two apart.
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F11",
            StreamNumber = 1,
            FunctionNumber = 11,
            Value = new List<SECSMessageTemplateBody>
            {
                s1f11Root,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 1,
                    DataType = SecsValueType.U4,
                    Label = "SVID (Status Variable ID: U4)",
                },
            },
        });

        // ---- S1F12 - Status Variable Namelist Reply ----
        var s1f12Root = new SECSMessageTemplateBody
        {
            OrderPosition = 0,
            DataType = SecsValueType.L,
            Label = "SV_Namelist (L:n status variable definitions)",
        };
        // The entry list takes position 1 so that its three items, SVID, SVNAME and UNITS, can
        // follow it at positions 2, 3 and 4.
        var s1f12Entry = new SECSMessageTemplateBody
        {
            OrderPosition = 1,
            DataType = SecsValueType.L,
            Label = "SV_Entry (L:3 per variable)",
        };
        // The five bodies are listed in OrderPosition order 0 to 4: the namelist, one entry list,
        // then the entry's U4 and two A items.
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F12",
            StreamNumber = 1,
            FunctionNumber = 12,
            Value = new List<SECSMessageTemplateBody>
            {
                s1f12Root,
                s1f12Entry,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 2,
                    DataType = SecsValueType.U4,
                    Label = "SVID (Status Variable ID: U4)",
                },
                new SECSMessageTemplateBody
                {
                    OrderPosition = 3,
                    DataType = SecsValueType.A,
                    Label = "SVNAME (Status Variable name: A)",
                },
                new SECSMessageTemplateBody
                {
                    OrderPosition = 4,
                    DataType = SecsValueType.A,
                    Label = "UNITS (Units of measure: A, A:0 if unknown SVID)",
                },
            },
        });

        // ---- S1F13 - Establish Communications Request ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F13",
            StreamNumber = 1,
            FunctionNumber = 13,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // One L body serves both sides. The label says the host fills it with an empty
                    // list and the equipment fills it with a two-item list, so the template fixes
                    // no children.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Communication Data (L:0 for Host, {L:2 MDLN SOFTREV} for Equipment)",
                },
            },
        });

        // ---- S1F14 - Establish Communications Request Ack ----
        var s1f14Root = new SECSMessageTemplateBody
        {
            OrderPosition = 0,
            DataType = SecsValueType.L,
            Label = "COMMACK_Data_List",
        };
        // Declared ahead of the Add but given position 2, because in the pre-order it comes after
        // the COMMACK byte at 1 and before the MDLN and SOFTREV items at 3 and 4 that it holds.
        var s1f14ModelList = new SECSMessageTemplateBody
        {
            OrderPosition = 2,
            DataType = SecsValueType.L,
            Label = "MDLN_SOFTREV_List (L:0 for Host, {L:2 MDLN SOFTREV} for Equipment)",
        };
        // Bodies are placed in the list in OrderPosition order (0 root, 1 COMMACK, 2 model list, 3
        // MDLN, 4 SOFTREV), so the list order and the stored positions agree.
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F14",
            StreamNumber = 1,
            FunctionNumber = 14,
            Value = new List<SECSMessageTemplateBody>
            {
                s1f14Root,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 1,
                    DataType = SecsValueType.B,
                    Label = "COMMACK (B:1, 0=Accepted, 1+=Denied)",
                },
                s1f14ModelList,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 3,
                    DataType = SecsValueType.A,
                    Label = "MDLN (A:20, Equipment only, Host sends empty)",
                },
                new SECSMessageTemplateBody
                {
                    OrderPosition = 4,
                    DataType = SecsValueType.A,
                    Label = "SOFTREV (A:20, Equipment only, Host sends empty)",
                },
            },
        });

        // ---- S1F15 - Request OFF-LINE ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F15",
            StreamNumber = 1,
            FunctionNumber = 15,
            Value = new List<SECSMessageTemplateBody>(),
        });

        // ---- S1F16 - OFF-LINE Acknowledge ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F16",
            StreamNumber = 1,
            FunctionNumber = 16,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // OFLACK is the message's only item, so it is the root at position 0 and no
                    // list wraps it.
                    OrderPosition = 0,
                    DataType = SecsValueType.B,
                    Label = "OFLACK (B:1 format, 0=Acknowledge, 1=Denied)",
                },
            },
        });

        // ---- S1F17 - Request ON-LINE ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F17",
            StreamNumber = 1,
            FunctionNumber = 17,
            Value = new List<SECSMessageTemplateBody>(),
        });

        // ---- S1F18 - ON-LINE Acknowledge ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F18",
            StreamNumber = 1,
            FunctionNumber = 18,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // Same single-byte shape as S1F16; only the label differs, with 0 meaning
                    // accepted.
                    OrderPosition = 0,
                    DataType = SecsValueType.B,
                    Label = "ONLACK (B:1 format, 0=Accepted, 1=Not accepted)",
                },
            },
        });

        // ---- S1F19 - GET Attribute Data Request ----
        var s1f19Root = new SECSMessageTemplateBody
        {
            OrderPosition = 0,
            DataType = SecsValueType.L,
            Label = "GetAttribute List (L:3 OBJTYPE, OBJID list, ATTRID list)",
        };
        // Position 2 follows OBJTYPE at 1, so the outer list's three items land at 1, 2 and 4,
        // with OBJID nested at 3 and ATTRID nested at 5.
        var s1f19ObjIdList = new SECSMessageTemplateBody
        {
            OrderPosition = 2,
            DataType = SecsValueType.L,
            Label = "OBJID List (L:m, empty = all objects)",
        };
        // Six bodies trace the pre-order: outer L(0), OBJTYPE A(1), OBJID list L(2), OBJID A(3),
        // ATTRID list L(4), ATTRID A(5). Two nested lists each carry one representative child.
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F19",
            StreamNumber = 1,
            FunctionNumber = 19,
            Value = new List<SECSMessageTemplateBody>
            {
                s1f19Root,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 1,
                    DataType = SecsValueType.A,
                    Label = "OBJTYPE (Object type: A)",
                },
                s1f19ObjIdList,
                new SECSMessageTemplateBody
                {
                    OrderPosition = 3,
                    DataType = SecsValueType.A,
                    Label = "OBJID (Object ID: A)",
                },
                new SECSMessageTemplateBody
                {
                    OrderPosition = 4,
                    DataType = SecsValueType.L,
                    Label = "ATTRID List (L:n, empty = all attributes)",
                },
                new SECSMessageTemplateBody
                {
                    OrderPosition = 5,
                    DataType = SecsValueType.A,
                    Label = "ATTRID (Attribute ID: A)",
                },
            },
        });

        // ---- S1F20 - Attribute Data ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F20",
            StreamNumber = 1,
            FunctionNumber = 20,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // S1F20 gets only a root list body, so no child item types are described for
                    // it.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Status Variable Data List",
                },
            },
        });

        // ---- S1F21 ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F21",
            StreamNumber = 1,
            FunctionNumber = 21,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // Root-only template: a single L at position 0 with no child bodies.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Status Variable ID List",
                },
            },
        });

        // ---- S1F22 ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F22",
            StreamNumber = 1,
            FunctionNumber = 22,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // Root-only template, with the same label as S1F20.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Status Variable Data List",
                },
            },
        });

        // ---- S1F23 ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F23",
            StreamNumber = 1,
            FunctionNumber = 23,
            Value = new List<SECSMessageTemplateBody>(),
        });

        // ---- S1F24 ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F24",
            StreamNumber = 1,
            FunctionNumber = 24,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // Root-only template: one L body at position 0.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Status Variable Limit List",
                },
            },
        });

        // ---- S1F25 ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F25",
            StreamNumber = 1,
            FunctionNumber = 25,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // Root-only template, with the same label as S1F21.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Status Variable ID List",
                },
            },
        });

        // ---- S1F26 ----
        templates.Add(new SECSMessageTemplate
        {
            Name = "S1F26",
            StreamNumber = 1,
            FunctionNumber = 26,
            Value = new List<SECSMessageTemplateBody>
            {
                new SECSMessageTemplateBody
                {
                    // Root-only template: one L body at position 0 and nothing beneath it.
                    OrderPosition = 0,
                    DataType = SecsValueType.L,
                    Label = "Status Variable Limit Data List",
                },
            },
        });

        // This pass runs after all templates are built, because each body is created inside its
        // template's initializer, before the template's Name can be read from a variable.
        foreach (var template in templates)
        {
            // Templates with an empty Value list, namely S1F1, S1F2, S1F15, S1F17 and S1F23, pass
            // through this inner loop without any change.
            foreach (var body in template.Value)
            {
                // Copies the owner's name onto the body, so all five S1F12 bodies end up with
                // "S1F12". This name is the only link from a body back to its template that is set
                // here.
                body.SECSMessageTemplateName = template.Name;
            }
        }

        // The list goes back unsaved; the caller adds it to the context and saves it.
        return templates;
    }
}
