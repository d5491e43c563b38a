using System.IO;
using System.Reflection;

namespace SyncLibrary.Parsers.PlayCounts.Sqlite
{
    public static class SyncLibrary
    {
        /// <summary>
        /// Writes the embedded native library of that name beside this assembly, so that it can be
        /// loaded by name. Nothing is written when the file is there and overwrite is false, or
        /// when this build holds no such resource.
        /// </summary>
        public static void UnpackEmbeddedResource(string fileName, bool overwrite)
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            if (File.Exists(path) && !overwrite)
            {
                return;
            }
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith("." + fileName))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (FileStream file = File.Create(path))
                    {
                        stream.CopyTo(file);
                    }
                    return;
                }
            }
        }
    }
}
