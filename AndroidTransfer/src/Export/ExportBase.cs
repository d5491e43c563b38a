/*
 * Declares the abstract export operations that exporters implement. Each returns an int, and the
 * ZIP variant also returns the archive path.
 */
namespace AndroidTransfer.Export
{
    public abstract class ExportBase
    {
        public abstract int ExportToPCFromDevice(string sourcePath, string name, string extension);

        public abstract int ExportDirToPCFromDevice(string sourcePath);

        public abstract int ExportZIPToPCFromDevice(string sourcePath, string name, string extension,out string zipPath);

        public abstract int ExportToPCFromComputer(string sourcePath, string name, string extension);

    }
}
