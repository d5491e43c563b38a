/*
 * Maps a phone folder name to an album name, folding camera folders into "Camera".
 */
namespace AdHttpCommLibrary.Communicate
{
    /// <summary>
    /// 相册名称
    /// </summary>
    public class ImageAlbum
    {
        /// <summary>
        /// 相机生成的文件夹名 (100ANDRO, 100MEDIA ...) 统一为 Camera
        /// </summary>
        public string CorectAlbumName(string folderName)
        {
            // A missing name and the DCIM root both count as the camera album.
            if (string.IsNullOrEmpty(folderName) || folderName == "DCIM")
            {
                return "Camera";
            }
            // Any eight-character name starting with three digits matches, for example 100ANDRO or
            // 123Notes.
            if (folderName.Length == 8 && char.IsDigit(folderName[0]) && char.IsDigit(folderName[1]) && char.IsDigit(folderName[2]))
            {
                return "Camera";
            }
            return folderName;
        }
    }
}
