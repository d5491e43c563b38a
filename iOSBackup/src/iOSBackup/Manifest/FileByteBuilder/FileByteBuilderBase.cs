/*
 * Template for turning a manifest record into file bytes: a subclass's OnBuild produces a
 * key/value dictionary, and Build passes it to ManifestDB.WriteBinaryManifestPlist and returns
 * that result.
 */
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    internal abstract class FileByteBuilderBase
    {
        public byte[] Build(MBFileRecord record, FileByteParameter parameter)
        {
            return ManifestDB.WriteBinaryManifestPlist(OnBuild(record, parameter));
        }
        protected abstract Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter);
    }
}
