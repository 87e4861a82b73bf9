/*
 * Error body of a device-connect call; every field is nullable, so any of them may be absent.
 */
namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// デバイス接続のエラー応答本文。
    /// </summary>
    public class ConnectDeviceErrorResult
    {
        public string? Message { get; set; }
        public bool? IsConnected { get; set; }
        public string? ConnectionName { get; set; }
    }
}
