using System;
using System.IO;

namespace LorneMex.Tests
{
    /// <summary>
    /// Gives each test its own temporary folder, deleted after the test.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TempFolderTest()
        {
            Directory.CreateDirectory(mDir);
        }

        public virtual void Dispose()
        {
            Directory.Delete(mDir, true);
        }
    }
}
