/*
 * Result of sending a message: the sent content, any response and its time, the transaction id,
 * and an error text; most fields are nullable.
 */
namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// メッセージ送信結果DTO
    /// </summary>
    public class SendMessageResultDto
    {
        public string? Message { get; set; }
        public object? Response { get; set; }
        public double? ResponseTime { get; set; }
        public int MessageId { get; set; }
        public string? DeviceName { get; set; }
        public string? Error { get; set; }
        public string? SentContent { get; set; }
        public int? TransactionId { get; set; }
    }
}
