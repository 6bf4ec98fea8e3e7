using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

namespace psacontentfile.Tests
{
    public class UnTarTests : TempFolder
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadsTarArchive(bool isGzipped)
        {
            byte[] data = Encoding.UTF8.GetBytes("tar content");
            using (Stream file = File.Create(Path.Combine(m_dir, "arc.tar")))
            using (Stream packed = isGzipped ? new GZipOutputStream(file) : file)
            using (TarOutputStream tar = new TarOutputStream(packed, Encoding.UTF8))
            {
                tar.PutNextEntry(TarEntry.CreateTarEntry("dir/"));
                tar.CloseEntry();
                TarEntry entry = TarEntry.CreateTarEntry("dir/file.txt");
                entry.Size = data.Length;
                tar.PutNextEntry(entry);
                tar.Write(data, 0, data.Length);
                tar.CloseEntry();
            }

            IPSAUnpacker unpacker = new PSAUnTar(isGzipped);
            unpacker.open(m_dir, new string[] { "arc.tar" });
            Assert.True(unpacker.toFirstFile());
            Assert.Equal("dir/", unpacker.currentFileName);
            Assert.True(unpacker.currentFileIsDirectory);
            Assert.True(unpacker.toNextFile());
            Assert.Equal("dir/file.txt", unpacker.currentFileName);
            Assert.False(unpacker.currentFileIsDirectory);
            Assert.Equal(data, readCurrent(unpacker));
            Assert.False(unpacker.toNextFile());
            unpacker.close();
        }
    }
}
