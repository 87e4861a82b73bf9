/*
 * Status of one device: connection flag and status text, with optional address, port and device
 * id, and a name that defaults to empty.
 */
namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// 単一デバイスのステータス情報DTO
    /// </summary>
    public class DeviceStatusDto
    {
        public bool IsConnected { get; set; }
        public string? StatusInfo { get; set; }
        public string? IPAddress { get; set; }
        public int? Port { get; set; }
        public int? DeviceId { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
