namespace SyleRen.Core.SecsGem;

/// <summary>
/// HSMS session types (SEMI E37).
/// </summary>
public enum HsmsSType : byte
{
    /// <summary>Data message.</summary>
    DataMessage = 0,

    /// <summary>Select request.</summary>
    SelectReq = 1,

    /// <summary>Select response.</summary>
    SelectRsp = 2,

    /// <summary>Deselect request.</summary>
    DeselectReq = 3,

    /// <summary>Deselect response.</summary>
    DeselectRsp = 4,

    /// <summary>Link test request.</summary>
    LinktestReq = 5,

    /// <summary>Link test response.</summary>
    LinktestRsp = 6,

    /// <summary>Reject request.</summary>
    RejectReq = 7,

    /// <summary>Separate request.</summary>
    SeparateReq = 9
}
