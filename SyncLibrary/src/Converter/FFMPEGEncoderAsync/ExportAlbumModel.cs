// SyncLibrary's album to export (its callers name it
// CalrivioPodLib.Converter.FFMPEGEncoderAsync.ExportAlbumModel): its folder name and its photos.
using CalrivioLib.Parsers.Photo;
using System.Collections.Generic;

namespace SyncLibrary.Converter.FFMPEGEncoderAsync
{
    public class ExportAlbumModel
    {
        public string AlbumName { get; set; }
        public List<NewPhoto> ExportPhotos { get; set; }
    }
}
