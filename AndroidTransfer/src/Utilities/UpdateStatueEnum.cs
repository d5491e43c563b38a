/*
 * Outcomes of an update check, from Success to network and server errors.
 */
namespace AndroidTransfer.Utilities
{
    public enum UpdateStatueEnum
    {
        BadRequest,
        Failed,
        NetworkNotAllowAccess,
        NoNetwork,
        ServerRespondError,
        Success
    }
}
