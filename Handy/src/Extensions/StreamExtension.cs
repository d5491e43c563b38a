using System.IO;

namespace Handy.Extensions
{
    public static class StreamExtension
    {
        /// <summary>
        /// writes the rest of the stream to a file (its folder is created); a null stream writes nothing
        /// </summary>
        public static bool ExtSaveToFile(this Stream stream, string filePath)
        {
            if (stream == null) {
                return false;
            }

            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder)) {
                Directory.CreateDirectory(folder);
            }

            using (var file = File.Create(filePath)) {
                stream.CopyTo(file);
            }

            return true;
        }

        /// <summary>
        /// reads the rest of the stream, and closes it when asked
        /// </summary>
        public static byte[] ExtReadAllBytes(this Stream stream, bool closeStream)
        {
            try {
                using (var memory = new MemoryStream()) {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            } finally {
                if (closeStream) {
                    stream.Dispose();
                }
            }
        }
    }
}
