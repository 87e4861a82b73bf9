/*
 * Mutable bag of seven string settings, each initialized from the matching default constant in
 * E127SmokeInitCatalog, so a new instance is usable before any value is edited.
 */
namespace FactoryHostClient.Wpf.Helpers;

public sealed class WaferSessionParameters
{
    public string CarrierId { get; set; } = E127SmokeInitCatalog.DefaultCarrierId;
    public string LotName { get; set; } = E127SmokeInitCatalog.DefaultLotName;
    public string RecipePath { get; set; } = E127SmokeInitCatalog.DefaultRecipePath;
    public string ProcessJobId { get; set; } = E127SmokeInitCatalog.DefaultProcessJobId;
    public string ControlJobId { get; set; } = E127SmokeInitCatalog.DefaultControlJobId;
    public string ImmId { get; set; } = E127SmokeInitCatalog.DefaultImmId;
    public string SubstSource { get; set; } = E127SmokeInitCatalog.DefaultSubstSource;
}
