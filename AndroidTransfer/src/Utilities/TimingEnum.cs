/*
 * Timing keys; PrepareT is the only value defined here.
 */
namespace AndroidTransfer.Utilities
{
    public enum TimingEnum
    {
        PrepareT
    }
}
