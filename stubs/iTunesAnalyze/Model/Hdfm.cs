// Stands in for iTunesAnalyze.Model of the absent iTunesAnalyze library: the header ("hdfm") of an
// iTunes .itl library file and the root of a device's iTunesCDB. Their EventCheckDLL asks the
// program for the folder of a helper DLL that the original decoders needed; the readers here need
// none, so it is kept for the program to register and is not raised.
using System.IO;
using System.Text;

namespace iTunesAnalyze.Model
{
    public delegate string CheckDLLHandler();

    public class Hdfm
    {
        public static event CheckDLLHandler EventCheckDLL;

        /// <summary>True when the file starts with the "hdfm" mark of an iTunes library.</summary>
        public static bool IsLibraryFile(string path)
        {
            byte[] head = new byte[4];
            using (FileStream stream = File.OpenRead(path))
            {
                return stream.Read(head, 0, 4) == 4 && Encoding.ASCII.GetString(head) == "hdfm";
            }
        }
    }

    public class ITunesCDBRoot
    {
        public static event CheckDLLHandler EventCheckDLL;
    }
}
