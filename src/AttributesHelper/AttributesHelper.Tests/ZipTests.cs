using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace psacontentfile.Tests
{
    public class ZipTests : TempFolder
    {
        private PSAUnZipper openArchive()
        {
            PSAUnZipper unzipper = new PSAUnZipper();
            unzipper.open(Path.Combine(m_dir, "arc.zip"));
            return unzipper;
        }

        [Fact]
        public void WritesEveryKindOfEntryAndReadsItBack()
        {
            string byPath = write("in/path.txt", "by path");
            string byStream = write("in/stream.txt", "by stream");
            write("docs/a.txt", "alpha");
            write("docs/sub/b.txt", "beta");
            string skipped = write("docs/skip.txt", "skipped");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root a=\"1\"/>");

            using (PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.High, 0))
            {
                zipper.addFileToZip("path.txt", byPath);
                using (FileStream f = File.OpenRead(byStream))
                    zipper.addFileToZip("stream.txt", f);
                zipper.addStringToZip("text\\utf8.txt", "привет");
                zipper.addXmlToZip("doc.xml", doc);
                zipper.addDirContentToZip("docs", Path.Combine(m_dir, "docs"), new string[] { skipped });
                Assert.Equal(new string[] { Path.Combine(m_dir, "arc.zip") }, zipper.Files);
            }

            Dictionary<string, string> read = new Dictionary<string, string>();
            PSAUnZipper unzipper = openArchive();
            for (bool more = unzipper.toFirstFile(); more; more = unzipper.toNextFile())
            {
                Assert.Equal(unzipper.currentFileName.EndsWith("/"), unzipper.currentFileIsDirectory);
                Assert.True(Math.Abs((DateTime.Now - unzipper.currentFileModificationTime).TotalMinutes) < 5);
                read.Add(unzipper.currentFileName, Encoding.UTF8.GetString(readCurrent(unzipper)));
            }
            unzipper.close();
            Assert.False(unzipper.opened);

            Assert.Equal("by path", read["path.txt"]);
            Assert.Equal("by stream", read["stream.txt"]);
            Assert.Equal("привет", read["text/utf8.txt"]);
            Assert.Contains("<root a=\"1\" />", read["doc.xml"]);
            Assert.Equal("", read["docs/"]);
            Assert.Equal("", read["docs/sub/"]);
            Assert.Equal("alpha", read["docs/a.txt"]);
            Assert.Equal("beta", read["docs/sub/b.txt"]);
            Assert.Equal(8, read.Count);
        }

        [Fact]
        public void SplitsIntoVolumesWhenAHeaderPatchCrossesAVolumeEnd()
        {
            PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.None, 26);
            foreach (string name in new string[] { "a.txt", "b.txt", "c.txt" })
                zipper.addStringToZip(name, "hello world " + name);
            zipper.close();

            string[] files = zipper.Files;
            string[] names = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                names[i] = "arc.zip" + (i > 0 ? i.ToString() : "");
                Assert.Equal(Path.Combine(m_dir, names[i]), files[i]);
                Assert.Equal(i < files.Length - 1, new FileInfo(files[i]).Length == 26);
            }

            PSAUnZipper unzipper = new PSAUnZipper();
            unzipper.open(m_dir, names);
            foreach (string name in new string[] { "a.txt", "b.txt", "c.txt" })
            {
                Assert.True(name == "a.txt" ? unzipper.toFirstFile() : unzipper.toNextFile());
                Assert.Equal(name, unzipper.currentFileName);
                Assert.Equal("hello world " + name, Encoding.UTF8.GetString(readCurrent(unzipper)));
            }
            unzipper.close();
        }

        [Fact]
        public void VolumesSeekFromTheEndAndAreReadAndWrittenAcrossTheFirstVolumeEnd()
        {
            SplittedFileStream stream = new SplittedFileStream(m_dir, "arc", ".zip", 4);
            stream.Write(Encoding.ASCII.GetBytes("0123456789"), 0, 10);
            Assert.Equal(7, stream.Seek(-3, SeekOrigin.End));
            stream.Position = 2;
            stream.Write(Encoding.ASCII.GetBytes("abcd"), 0, 4);
            stream.Close();
            Assert.Equal(3, stream.Files.Length);

            byte[] buf = new byte[10];
            stream = new SplittedFileStream(m_dir, new string[] { "arc.zip", "arc.zip1", "arc.zip2" });
            Assert.Equal(10, stream.Read(buf, 0, 10));
            stream.Close();
            Assert.Equal("01abcd6789", Encoding.ASCII.GetString(buf));
        }

        [Fact]
        public void LocatesAnEntryAndReadsIt()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><item>x</item></root>");
            using (PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.None, 0))
            {
                zipper.addStringToZip("first.txt", "first");
                zipper.addXmlToZip("Dir/Doc.xml", doc);
                zipper.addStringToZip("last.txt", "last");
            }

            PSAUnZipper unzipper = openArchive();
            Assert.False(unzipper.locateFile("dir\\doc.xml", true));
            Assert.True(unzipper.locateFile("dir\\doc.xml", false));
            Assert.Equal("Dir/Doc.xml", unzipper.currentFileName);
            Assert.Equal("x", unzipper.readXml().SelectSingleNode("/root/item").InnerText);

            Assert.True(unzipper.toNextFile());
            Assert.Equal("last.txt", unzipper.currentFileName);

            using (StreamReader reader = new StreamReader(unzipper.GetFileStream("first.txt")))
                Assert.Equal("first", reader.ReadToEnd());
            Assert.Throws<PSAUnZipperException>(() => unzipper.GetFileStream("First.txt"));
            unzipper.close();
        }

        [Fact]
        public void ExtractsOneEntry()
        {
            using (PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.Normal, 0))
            {
                zipper.addStringToZip("a.txt", "alpha");
                zipper.addStringToZip("b.txt", "beta");
            }
            string dest = Path.Combine(m_dir, "b.out");

            PSAUnZipper unzipper = openArchive();
            unzipper.ExtractToFile("b.txt", dest);
            Assert.Throws<PSAUnZipperException>(() => unzipper.ExtractToFile("c.txt", dest));
            unzipper.close();

            Assert.Equal("beta", File.ReadAllText(dest));
        }

        [Fact]
        public void ReportsMissingFiles()
        {
            PSAZipperException exc;
            using (PSAZipper zipper = new PSAZipper(m_dir, "arc", ".zip", CompressionLevel.Normal, 0))
                exc = Assert.Throws<PSAZipperException>(() => zipper.addFileToZip("x", Path.Combine(m_dir, "missing")));
            Assert.IsType<FileAccessException>(exc.InnerException);

            Assert.Throws<PSAUnZipperException>(() => new PSAUnZipper().open(Path.Combine(m_dir, "missing.zip")));
        }
    }
}
