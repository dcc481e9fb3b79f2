using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Gives each test a temp folder of its own, deleted after the test.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));

        protected TempFolderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public virtual void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }
}
