namespace GarnoNex.Secs.Hsms;

/// <summary>HSMS connection role: Active connects out, Passive listens.</summary>
public enum HsmsConnectionMode
{
    Active,
    Passive
}
