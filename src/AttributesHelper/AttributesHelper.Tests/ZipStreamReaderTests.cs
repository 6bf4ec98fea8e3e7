using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace psacontentfile.Tests
{
    public class ZipStreamReaderTests
    {
        [Fact]
        public void ReadsZipThroughNativeCallback()
        {
            MemoryStream zip = new MemoryStream();
            using (ZipOutputStream output = new ZipOutputStream(zip))
            {
                output.IsStreamOwner = false;
                foreach (string name in new string[] { "one.txt", "two.txt" })
                {
                    output.PutNextEntry(new ZipEntry(name));
                    byte[] data = Encoding.UTF8.GetBytes(new string(name[0], 5000));
                    output.Write(data, 0, data.Length);
                }
            }
            zip.Position = 0;

            // the native caller: hands the archive out in pieces of at most sz bytes
            ZipStreamReader.CallbackDelegate callback = (caller, buf, sz) =>
            {
                byte[] piece = new byte[Math.Min(sz, 1000u)];
                int n = zip.Read(piece, 0, piece.Length);
                Marshal.Copy(piece, 0, buf, n);
                return (uint)n;
            };
            ZipStreamReader reader = new ZipStreamReader(IntPtr.Zero, Marshal.GetFunctionPointerForDelegate(callback));

            IntPtr native = Marshal.AllocHGlobal(512);
            try
            {
                foreach (string name in new string[] { "one.txt", "two.txt" })
                {
                    Assert.Equal(name, reader.GetNextEntry().Name);
                    StringBuilder text = new StringBuilder();
                    byte[] chunk = new byte[512];
                    for (uint n; (n = reader.Read(native, 512)) > 0; )
                    {
                        Marshal.Copy(native, chunk, 0, (int)n);
                        text.Append(Encoding.UTF8.GetString(chunk, 0, (int)n));
                    }
                    Assert.Equal(new string(name[0], 5000), text.ToString());
                }
                Assert.Null(reader.GetNextEntry());
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
            GC.KeepAlive(callback);
        }
    }
}
