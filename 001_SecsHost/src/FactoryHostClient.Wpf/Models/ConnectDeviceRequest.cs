/*
 * Holds the connection fields that SecsBackendService converts into the back end's connection
 * parameter to connect or save.
 */
namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// デバイス接続要求。
    /// </summary>
    public class ConnectDeviceRequest
    {
        public string ConnectionName { get; set; } = string.Empty;
        public string IPAddress { get; set; } = string.Empty;
        public int Port { get; set; }
        public int DeviceId { get; set; }
    }
}
