namespace SyncLibrary
{
    /// <summary>Where the files an import takes come from: the computer's folders or the iTunes library.</summary>
    public enum ImportWay
    {
        FromPC,
        FromiTunes
    }
}
