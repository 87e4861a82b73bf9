/*
 * Exposes the back-end message-type description lookup in the WPF helpers namespace, passing
 * stream and function through unchanged.
 */
namespace FactoryHostClient.Wpf.Helpers;

public static class MessageDescriptionHelper
{
    public static string GetMessageTypeDescription(int stream, int function)
        => FactoryHostBackEnd.Helpers.MessageDescriptionHelper.GetMessageTypeDescription(stream, function);
}
