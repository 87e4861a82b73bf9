/*
 * Maps one equipment-constant namelist element, given as ordered (type, value) pairs, to an entry
 * record. Fields are assigned by position as ECID, name, min, max, default and optional units.
 * Before mapping, a leading count field is dropped when it matches the number of fields after it
 * and the next two fields are ASCII-typed.
 */
using System.Globalization;
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>Parses SECS equipment constant namelist entries.</summary>
public static class SecsEcNamelistParser
{
    /// <summary>Maps five parsed list elements: ECID, name, min, max, default.</summary>
    public static EquipmentConstantNamelistEntry? TryMapEntry(
        IReadOnlyList<(string Type, string Value)> fields,
        int index)
    {
        // Null or fewer than two fields gives null, so a single-value entry is never produced.
        if (fields == null || fields.Count < 2)
        {
            return null;
        }

        fields = StripLeadingListLengthArtifact(fields);

        // Five or more fields give a full entry, marked Incomplete only when the ECID is blank. A
        // sixth field becomes Units, and fields past it appear only in Types.
        if (fields.Count >= 5)
        {
            return new EquipmentConstantNamelistEntry
            {
                Index = index,
                Ecid = fields[0].Value,
                Name = fields[1].Value,
                Min = fields[2].Value,
                Max = fields[3].Value,
                Default = fields[4].Value,
                Units = fields.Count > 5 ? fields[5].Value : string.Empty,
                Types = string.Join(", ", fields.Select(f => f.Type)),
                Status = string.IsNullOrWhiteSpace(fields[0].Value) ? "Incomplete" : "OK"
            };
        }

        // Two to four fields give a Partial entry, with the missing positions left empty.
        return new EquipmentConstantNamelistEntry
        {
            Index = index,
            Ecid = fields[0].Value,
            Name = fields.Count > 1 ? fields[1].Value : string.Empty,
            Min = fields.Count > 2 ? fields[2].Value : string.Empty,
            Max = fields.Count > 3 ? fields[3].Value : string.Empty,
            Default = fields.Count > 4 ? fields[4].Value : string.Empty,
            Units = string.Empty,
            Types = string.Join(", ", fields.Select(f => f.Type)),
            Status = "Partial"
        };
    }

    /// <summary>
    /// Type strings starting with A or W, in either case, count as text.
    /// </summary>
    public static bool LooksLikeAscii(string dataType) =>
        dataType.StartsWith("A", StringComparison.OrdinalIgnoreCase)
        || dataType.StartsWith("W", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Some gateways prepend element 0 = namelist element count before ECID/name/min/max/default.
    /// </summary>
    private static IReadOnlyList<(string Type, string Value)> StripLeadingListLengthArtifact(
        IReadOnlyList<(string Type, string Value)> fields)
    {
        if (fields.Count < 3)
        {
            return fields;
        }

        if (!int.TryParse(fields[0].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lengthHint))
        {
            return fields;
        }

        // The count must equal the number of fields after it, e.g. a first value of 5 with six
        // fields in total.
        if (lengthHint != fields.Count - 1)
        {
            return fields;
        }

        // Both following fields must be text-typed, so a numeric ECID after the count keeps the
        // count in place.
        if (!LooksLikeAscii(fields[1].Type) || !LooksLikeAscii(fields[2].Type))
        {
            return fields;
        }

        return fields.Skip(1).ToList();
    }
}
