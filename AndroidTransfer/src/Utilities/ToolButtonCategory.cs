/*
 * Tool button groups: audio/video, file system, information, photo and Safari.
 */
namespace AndroidTransfer.Utilities
{
    public enum ToolButtonCategory
    {
        AudioVideo,
        FileSystem,
        Information,
        Photo,
        Safari
    }
}
