/*
 * Builds SECS message bodies as trees of SecsMessageBodyDto for a wafer-flow sequence:
 * communications setup, client connect, remote commands, service state change, recipe listing,
 * process job creation, substrate updates, job end and transfer commands. Each public method
 * returns a new one-element list whose root is a labelled "L" item at OrderPosition 0. Leaf values
 * are written as text and converted by ParseValue to the CLR type that matches their SECS type
 * code. ServiceParameterPair wraps a name and value in the SPNAME/SPVAL list that the service
 * requests use. The session-based builders read their identifiers from WaferSessionParameters, and
 * nothing is kept between calls.
 */
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Helpers;

public static class WaferFlowMessageBuilder
{
    /// <summary>
    /// The root has no children, so the body is just an empty labelled L item.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildEstablishCommunicationsBody() =>
    [
        new() { Label = "EstablishCommunications", OrderPosition = 0, DataType = "L", Value = new List<SecsMessageBodyDto>() },
    ];

    /// <summary>
    /// Client-connect service request. Four header leaves come first (DATAID 1, OPID 0, empty
    /// OBJSPEC, SVCNAME), and then a parameter list at OrderPosition 4 carries the client identity,
    /// interface version and type as ASCII pairs. Leaf never sets OrderPosition, so only the nested
    /// lists carry explicit positions, and each of those matches its index among the children.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildClientConnectBody() =>
    [
        new()
        {
            Label = "GSR_ClientConnect",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                Leaf("DATAID", "U4", "1"),
                Leaf("OPID", "U4", "0"),
                Leaf("OBJSPEC", "A", ""),
                Leaf("SVCNAME", "A", "ClientConnect"),
                new()
                {
                    Label = "ServiceParameterList",
                    OrderPosition = 4,
                    DataType = "L",
                    Value = new List<SecsMessageBodyDto>
                    {
                        ServiceParameterPair(0, "ClientID", "COATER/DEVELOPPER", "A"),
                        ServiceParameterPair(1, "ClientInterfaceVer", "003000", "A"),
                        ServiceParameterPair(2, "ClientType", "Ctrl", "A"),
                    },
                },
            },
        },
    ];

    /// <summary>
    /// The rcmd text goes both into the root label and into the RCMD leaf, and CommandParameters is
    /// always empty. Example: rcmd "START" gives the root label "RCMD_START" and the RCMD value
    /// "START". A null rcmd yields the label "RCMD_" and a null RCMD value.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildRcmdBody(string rcmd) =>
    [
        new()
        {
            Label = $"RCMD_{rcmd}",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                Leaf("DATAID", "U4", "1"),
                Leaf("OBJSPEC", "A", ""),
                Leaf("RCMD", "A", rcmd),
                new() { Label = "CommandParameters", OrderPosition = 3, DataType = "L", Value = new List<SecsMessageBodyDto>() },
            },
        },
    ];

    /// <summary>
    /// Uses the same header as client connect, but with SVCNAME ChangeService and a single
    /// ServiceState pair typed U1. Its text "1" is parsed into the byte 1.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildChangeServiceInServiceBody() =>
    [
        new()
        {
            Label = "GSR_ChangeService_InService",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                Leaf("DATAID", "U4", "1"),
                Leaf("OPID", "U4", "0"),
                Leaf("OBJSPEC", "A", ""),
                Leaf("SVCNAME", "A", "ChangeService"),
                new()
                {
                    Label = "ServiceParameterList",
                    OrderPosition = 4,
                    DataType = "L",
                    Value = new List<SecsMessageBodyDto>
                    {
                        ServiceParameterPair(0, "ServiceState", "1", "U1"),
                    },
                },
            },
        },
    ];

    /// <summary>
    /// Both arguments are sent as given. Rattribute is typed U1, so text that does not parse as a
    /// byte, such as "300" or "abc", stays a string in the leaf while DataType still reads U1.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildRecipeListBody(string rdirectory, string rattribute) =>
    [
        new()
        {
            Label = "S7F65_RecipeList",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                Leaf("Rdirectory", "A", rdirectory),
                Leaf("Rattribute", "U1", rattribute),
            },
        },
    ];

    /// <summary>
    /// Assembles the process job request from the session: job id, carrier and slot list, recipe
    /// path with tuning parameters, and start flag. The seven children of ProcessJob are DATAID,
    /// PRJOBID, MF, PRMtlNameList (position 3), RecipeParameters (position 4), PRPROCESSSTART and
    /// PRPAUSEEVENT (position 6).
    /// </summary>
    public static List<SecsMessageBodyDto> BuildS16ProcessJobBody(WaferSessionParameters session, int waferCount)
    {
        // Creates one SLOTID leaf per wafer, numbered from 1 to waferCount, so a count of 3 gives
        // slots 1, 2 and 3. A count of 0 gives an empty SLOTIDs list, and a negative count throws
        // ArgumentOutOfRangeException from Enumerable.Range. Slot numbers above 255 do not fit a
        // byte and stay strings.
        var slotIdItems = Enumerable.Range(1, waferCount)
            .Select(i => Leaf("SLOTID", "U1", i.ToString()))
            .ToList();

        // The two tuning pairs are built inline rather than through ServiceParameterPair, so they
        // carry no OrderPosition and no "SP:" label prefix. InspectionTime is fixed at 0, and
        // IMLotID copies the session lot name.
        var recipeTuning = new List<SecsMessageBodyDto>
        {
            new()
            {
                Label = "InspectionTime",
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    Leaf("SPNAME", "A", "InspectionTime"),
                    Leaf("SPVAL", "U4", "0"),
                },
            },
            new()
            {
                Label = "IMLotID",
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    Leaf("SPNAME", "A", "IMLotID"),
                    Leaf("SPVAL", "A", session.LotName),
                },
            },
        };

        // ParseValue has no case for the Bi type code, so MF keeps the string "13". PRRECIPEMETHOD
        // parses to the byte 2, and PRPROCESSSTART parses to the bool true.
        return
        [
            new()
            {
                Label = "ProcessJob",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    Leaf("DATAID", "U4", "1"),
                    Leaf("PRJOBID", "A", session.ProcessJobId),
                    Leaf("MF", "Bi", "13"),
                    new()
                    {
                        Label = "PRMtlNameList",
                        OrderPosition = 3,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            Leaf("CARRIERID", "A", session.CarrierId),
                            new() { Label = "SLOTIDs", DataType = "L", Value = slotIdItems },
                        },
                    },
                    new()
                    {
                        Label = "RecipeParameters",
                        OrderPosition = 4,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            Leaf("PRRECIPEMETHOD", "U1", "2"),
                            Leaf("RCPSPEC", "A", session.RecipePath),
                            new() { Label = "RecipeTuning", DataType = "L", Value = recipeTuning },
                        },
                    },
                    Leaf("PRPROCESSSTART", "Bo", "True"),
                    new() { Label = "PRPAUSEEVENT", OrderPosition = 6, DataType = "L", Value = new List<SecsMessageBodyDto>() },
                },
            },
        ];
    }

    /// <summary>
    /// Reports one wafer slot's processing state. substProcState arrives as a byte and is turned
    /// back into text so that ParseValue restores it as a U1 byte. slotNo follows the same U1 path,
    /// so values above 255 stay strings.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildUpdateSubstrateObjectBody(
        WaferSessionParameters session, int slotNo, byte substProcState)
    {
        // The substrate id is built from the session carrier and the slot number, then sent as the
        // first of nine service pairs numbered 0 to 8. SubstProcState and SlotNo are typed U1, and
        // all the other pairs are ASCII.
        var substrateId = E127SmokeInitCatalog.FormatSubstrateId(session.CarrierId, slotNo);
        return
        [
            new()
            {
                Label = "GSR_UpdateSubstrateObject",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    Leaf("DATAID", "U4", "1"),
                    Leaf("OPID", "U4", "0"),
                    Leaf("OBJSPEC", "A", ""),
                    Leaf("SVCNAME", "A", "UpdateSubstrateObject"),
                    new()
                    {
                        Label = "ServiceParameterList",
                        OrderPosition = 4,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            ServiceParameterPair(0, "SubstrateID", substrateId, "A"),
                            ServiceParameterPair(1, "SubstProcState", substProcState.ToString(), "U1"),
                            ServiceParameterPair(2, "SubstSource", session.SubstSource, "A"),
                            ServiceParameterPair(3, "CarrierID", session.CarrierId, "A"),
                            ServiceParameterPair(4, "SlotNo", slotNo.ToString(), "U1"),
                            ServiceParameterPair(5, "ProcessJobID", session.ProcessJobId, "A"),
                            ServiceParameterPair(6, "ControlJobID", session.ControlJobId, "A"),
                            ServiceParameterPair(7, "LotName", session.LotName, "A"),
                            ServiceParameterPair(8, "IMM_ID", session.ImmId, "A"),
                        },
                    },
                },
            },
        ];
    }

    /// <summary>
    /// JobName and ProcessJobID both carry session.ProcessJobId, and TransferInformation is always
    /// an empty ASCII value. The lot name is the first of the four pairs.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildPjEndBody(WaferSessionParameters session) =>
    [
        new()
        {
            Label = "GSR_PJEnd",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                Leaf("DATAID", "U4", "1"),
                Leaf("OPID", "U4", "0"),
                Leaf("OBJSPEC", "A", ""),
                Leaf("SVCNAME", "A", "PJEnd"),
                new()
                {
                    Label = "ServiceParameterList",
                    OrderPosition = 4,
                    DataType = "L",
                    Value = new List<SecsMessageBodyDto>
                    {
                        ServiceParameterPair(0, "LotName", session.LotName, "A"),
                        ServiceParameterPair(1, "JobName", session.ProcessJobId, "A"),
                        ServiceParameterPair(2, "ProcessJobID", session.ProcessJobId, "A"),
                        ServiceParameterPair(3, "TransferInformation", "", "A"),
                    },
                },
            },
        },
    ];

    /// <summary>
    /// Unlike the other builders, this one sets its values directly instead of through Leaf, so
    /// TRLINK and MCINDEX are already uint 1 and no parsing happens. CommandParameters holds a
    /// single CPNAME/CPVAL pair whose value is microCommand as given.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildXfrCommandBody(string microCommand) =>
    [
        new()
        {
            Label = "XfrCommand",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                new() { Label = "TRLINK", DataType = "U4", Value = 1u },
                new() { Label = "MCINDEX", DataType = "U4", Value = 1u },
                new() { Label = "HOCMDNAME", DataType = "A", Value = "XfrCommand.req" },
                new()
                {
                    Label = "CommandParameters",
                    OrderPosition = 3,
                    DataType = "L",
                    Value = new List<SecsMessageBodyDto>
                    {
                        new()
                        {
                            // This pair label is text only; the CPNAME and CPVAL children carry
                            // the actual name and value.
                            Label = "XfrCommandName pair",
                            DataType = "L",
                            Value = new List<SecsMessageBodyDto>
                            {
                                new() { Label = "CPNAME", DataType = "A", Value = "XfrCommandName" },
                                new() { Label = "CPVAL", DataType = "A", Value = microCommand },
                            },
                        },
                    },
                },
            },
        },
    ];

    /// <summary>
    /// Fixed verification body: TRLINK 1 and an XfrStatus list at position 1 that holds HOACK true
    /// and an empty ErrorList. It takes no input, so every call builds an equal tree.
    /// </summary>
    public static List<SecsMessageBodyDto> BuildXfrVerifyBody() =>
    [
        new()
        {
            Label = "XfrVerify",
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                new() { Label = "TRLINK", DataType = "U4", Value = 1u },
                new()
                {
                    Label = "XfrStatus",
                    OrderPosition = 1,
                    DataType = "L",
                    Value = new List<SecsMessageBodyDto>
                    {
                        new() { Label = "HOACK", DataType = "Bo", Value = true },
                        new() { Label = "ErrorList", DataType = "L", Value = new List<SecsMessageBodyDto>() },
                    },
                },
            },
        },
    ];

    /// <summary>
    /// Builds a leaf with OrderPosition left at its default. Its Value is the text converted by
    /// ParseValue for the given type code.
    /// </summary>
    private static SecsMessageBodyDto Leaf(string label, string dataType, string value) =>
        new()
        {
            Label = label,
            DataType = dataType,
            Value = ParseValue(value, dataType),
        };

    /// <summary>
    /// Wraps a service parameter as an L item of SPNAME and SPVAL. The label gets an "SP: " prefix,
    /// and spValType defaults to ASCII. Example: (1, "SlotNo", "5", "U1") gives the label "SP:
    /// SlotNo" at position 1, with SPVAL holding the byte 5.
    /// </summary>
    private static SecsMessageBodyDto ServiceParameterPair(int order, string spName, string spVal, string spValType = "A") =>
        new()
        {
            Label = $"SP: {spName}",
            OrderPosition = order,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>
            {
                Leaf("SPNAME", "A", spName),
                Leaf("SPVAL", spValType, spVal),
            },
        };

    /// <summary>
    /// Converts text to the CLR type for its SECS code: U1 to byte, U4 to uint and Bo to bool,
    /// while every other code keeps the string. A failed numeric parse keeps the original string.
    /// For Bo, "True" or "false" parse in any letter case, and any other text is true only when it
    /// is exactly "1", so "0" or "yes" give false.
    /// </summary>
    private static object ParseValue(string value, string dataType) =>
        dataType switch
        {
            "U1" => byte.TryParse(value, out var u1) ? u1 : value,
            "U4" => uint.TryParse(value, out var u4) ? u4 : value,
            "Bo" => bool.TryParse(value, out var bo) ? bo : value == "1",
            _ => value,
        };
}
