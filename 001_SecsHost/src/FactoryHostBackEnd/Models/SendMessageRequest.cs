/*
 * Request body naming the target device for a send.
 */
namespace FactoryHostBackEnd.Models
{
    public class SendMessageRequest
    {
        public string? DeviceName { get; set; }
    }
}
