/*
 * Parameters for opening a connection; name and IP are required, Mode defaults to "Active".
 */
namespace FactoryHostBackEnd.Models
{
    public class SECSConnectionParameter
    {
        public required string ConnectionName { get; set; }
        public required string IPAddress { get; set; }
        public int Port { get; set; }
        public int DeviceId { get; set; }
        public string Mode { get; set; } = "Active";
    }
}
