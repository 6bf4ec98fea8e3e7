using System;
using System.IO;
using Xunit;

namespace psacontentfile.Tests
{
    /// <summary>
    /// Base of the test classes: a fresh temp folder for each test, removed afterwards
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string m_dir = Path.Combine(Path.GetTempPath(), "psa" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(m_dir);
        }

        protected string write(string relative, string text)
        {
            string file = Path.Combine(m_dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        protected static byte[] readCurrent(IPSAUnpacker unpacker)
        {
            byte[] buf = new byte[unpacker.currentFileUncompressedSize];
            Assert.Equal(buf.Length, unpacker.read(buf));
            return buf;
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }
    }
}
