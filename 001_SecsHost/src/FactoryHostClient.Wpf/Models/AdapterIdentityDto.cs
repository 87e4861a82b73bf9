namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// A local network adapter as the scripts licence status reports it (MachineIdentity.AdapterInfo).
    /// </summary>
    public sealed class AdapterIdentityDto
    {
        /// <summary>
        /// The strings default to empty rather than null, so readers need no null checks.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string MacAddress { get; set; } = string.Empty;
        public string SecurityId { get; set; } = string.Empty;
        public bool IsPreferred { get; set; }
    }
}
