namespace AndroidTransfer.Utilities
{
    public enum StreamKind
    {
        General,
        Video
    }
}
