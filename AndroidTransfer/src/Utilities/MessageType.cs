/*
 * The states a message can be in: Drafts, InBox, OutBox, SendFailed, WaitForSend.
 */
namespace AndroidTransfer.Utilities
{
    public enum MessageType
    {
        Drafts,
        InBox,
        OutBox,
        SendFailed,
        WaitForSend
    }
}
