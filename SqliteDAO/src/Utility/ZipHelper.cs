/*
 * Compresses bytes to GZip and back entirely in memory: Compress writes the input through a
 * GZipStream into a MemoryStream, and Decompress copies a GZipStream over the input into another
 * MemoryStream.
 */
using System.IO;
using System.IO.Compression;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// GZip, the compression of the note bodies in NoteStore.sqlite (ZICNOTEDATA.ZDATA).
    /// </summary>
    public static class ZipHelper
    {
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                // The GZipStream is disposed before ToArray so that its last block and trailer are
                // already in output.
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
