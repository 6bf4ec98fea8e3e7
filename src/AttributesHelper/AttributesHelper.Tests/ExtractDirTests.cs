using System;
using System.IO;
using Xunit;

namespace psacontentfile.Tests
{
    public class ExtractDirTests : TempFolder
    {
        [Fact]
        public void ExtractsNestedFolderSkippingIgnoredNames()
        {
            write("docs/a.txt", "alpha");
            write("docs/sub/b.txt", "beta");
            write("docs/skip.txt", "skipped");
            using (PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.Normal, 0))
                zipper.addDirContentToZip("docs", Path.Combine(m_dir, "docs"), null);

            string target = Path.Combine(m_dir, "out");
            PSAUnZipper unzipper = new PSAUnZipper();
            unzipper.open(Path.Combine(m_dir, "arc.zip"));
            string[] extracted = unzipper.ExtractDir("docs", target, new string[] { "skip.txt" });
            unzipper.close();

            Array.Sort(extracted);
            Assert.Equal(new string[] { Path.Combine(target, "a.txt"), Path.Combine(target, "sub", "b.txt") }, extracted);
            Assert.Equal("alpha", File.ReadAllText(extracted[0]));
            Assert.Equal("beta", File.ReadAllText(extracted[1]));
            Assert.False(File.Exists(Path.Combine(target, "skip.txt")));
        }

        [Fact]
        public void RefusesEntryOutsideTarget()
        {
            using (PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.Normal, 0))
            {
                zipper.addStringToZip("docs/ok.txt", "ok");
                zipper.addStringToZip("docs/../../evil.txt", "evil");
            }

            string target = Path.Combine(m_dir, "out", "docs");
            PSAUnZipper unzipper = new PSAUnZipper();
            unzipper.open(Path.Combine(m_dir, "arc.zip"));
            PSAUnZipperException exc = Assert.Throws<PSAUnZipperException>(() => unzipper.ExtractDir("docs", target));
            unzipper.close();

            Assert.Contains("points outside", exc.Message);
            Assert.Equal(new string[] { Path.Combine(m_dir, "arc.zip") }, Directory.GetFiles(m_dir, "*", SearchOption.AllDirectories));
        }
    }
}
