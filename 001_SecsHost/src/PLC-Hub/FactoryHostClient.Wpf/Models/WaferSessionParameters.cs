namespace FactoryHostClient.Wpf.Helpers;

public sealed class WaferSessionParameters
{
    public string CarrierId { get; set; } = "AHA5";
    public string LotName { get; set; } = "Lot_AHA5";
    public string RecipePath { get; set; } = "Engineering\\Recipe.rcp";
    public string ProcessJobId { get; set; } = "VFH-E127-PJ01";
    public string ControlJobId { get; set; } = "VFH-CJ01";
    public string ImmId { get; set; } = "TELE127";
    public string SubstSource { get; set; } = "TRACK";
}
