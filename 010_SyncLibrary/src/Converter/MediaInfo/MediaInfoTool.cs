// SyncLibrary's media information helper (its callers name the namespace
// CalrivioPodLib.Converter.MediaInfo); the file facts themselves come from
// ConvertEncoder.GetMediaInfo.
namespace SyncLibrary.Converter.MediaInfo
{
    public class MediaInfoTool
    {
        private static MediaInfoTool _instence;

        public static MediaInfoTool getInstence()
        {
            if (_instence == null)
            {
                _instence = new MediaInfoTool();
            }
            return _instence;
        }
    }
}
