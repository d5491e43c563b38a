using System;
using System.IO;
using Xunit;

// The settings and config tests below point the user's application-data folder at a temp folder
// and share program-wide singletons, so the tests of this assembly run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidTransfer.Tests
{
    /// <summary>
    /// Points the application-data folder (under Mono: XDG_CONFIG_HOME) at a temp folder, so the
    /// program's settings plists are written there, and puts it back afterwards.
    /// </summary>
    public class AppDataFolder : IDisposable
    {
        private readonly string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Root = Path.Combine(Path.GetTempPath(), "a2-appdata-" + Guid.NewGuid().ToString("N"));

        public AppDataFolder()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
