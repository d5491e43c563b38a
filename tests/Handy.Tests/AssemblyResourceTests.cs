using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Handy.Resources;
using Xunit;

namespace Handy.Tests
{
    /// <summary>
    /// Each test instance gets its own temp folder, deleted in Dispose, so tests never share files.
    /// </summary>
    public class AssemblyResourceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "HandyTests_" + Guid.NewGuid().ToString("N"));
        private readonly System.Reflection.Assembly _assembly = typeof(AssemblyResourceTests).Assembly;

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void ReleasesResourceToDiskAndReadsItsBytes()
        {
            var path = Path.Combine(_folder, "out", "sample.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A file already sits at the target path; the assert below shows that
            // ReleasingResources replaces it.
            File.WriteAllText(path, "older copy");

            Assert.True(AssemblyResource.ReleasingResources(_assembly, "sample.txt", path));
            Assert.Equal("embedded sample\n", File.ReadAllText(path));
            // The resource was released as "sample.txt" and is read here as "SAMPLE.TXT", so the
            // name lookup must ignore case.
            Assert.Equal("embedded sample\n", Encoding.UTF8.GetString(AssemblyResource.GetResourceByte(_assembly, "SAMPLE.TXT")));
        }

        [Fact]
        public void ListKeepsExistingFilesAndMissingResourceGivesNothing()
        {
            var names = new List<string> { "sample.txt" };
            AssemblyResource.ReleasingResourcesList(_assembly, "", _folder, names);
            Assert.Equal("embedded sample\n", File.ReadAllText(Path.Combine(_folder, "sample.txt")));
            // The second list release must leave this file alone, unlike ReleasingResources above,
            // which overwrote the older copy.
            File.WriteAllText(Path.Combine(_folder, "sample.txt"), "kept");
            AssemblyResource.ReleasingResourcesList(_assembly, "", _folder, names);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(_folder, "sample.txt")));

            // A missing resource returns false, writes no file and gives null bytes.
            Assert.False(AssemblyResource.ReleasingResources(_assembly, "absent.bin", Path.Combine(_folder, "absent.bin")));
            Assert.False(File.Exists(Path.Combine(_folder, "absent.bin")));
            Assert.Null(AssemblyResource.GetResourceByte(_assembly, "absent.bin"));
        }
    }
}
