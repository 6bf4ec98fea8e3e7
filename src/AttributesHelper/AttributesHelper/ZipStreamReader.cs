/*
 * Lets native code unpack a ZIP stream whose bytes it supplies through a read callback. The
 * constructor turns the native function pointer into a delegate and wraps this object in a
 * ZipInputStream. Whenever the ZIP reader needs compressed bytes it calls the Stream.Read
 * override, which asks the callback to fill an unmanaged buffer. Native callers step through
 * entries with GetNextEntry and pull decompressed data of the current entry with Read(IntPtr,
 * uint). The stream is forward-only: it reports no length, ignores positioning and rejects writes.
 */
using System;
using System.Runtime.InteropServices;

using ICSharpCode.SharpZipLib.Zip;

namespace psacontentfile
{
    public sealed class ZipStreamReader: System.IO.Stream
    {
        /// <summary>
        /// Signature of the native read function: it receives the caller pointer given to the
        /// constructor, a buffer and its size, and returns how many bytes it placed in the buffer,
        /// with 0 meaning no more data; it must use the cdecl convention declared here.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate uint CallbackDelegate (
            IntPtr    pObj,
            IntPtr    buf,
            uint      sz);

        /// <summary>
        /// Opaque pointer passed back unchanged as pObj on every callback.
        /// </summary>
        private IntPtr m_caller = IntPtr.Zero;
        private CallbackDelegate m_readCallback = null;
        private ICSharpCode.SharpZipLib.Zip.ZipInputStream m_zipStream = null;
        private ICSharpCode.SharpZipLib.Zip.ZipEntry m_entry = null;

        public ZipStreamReader(IntPtr caller, IntPtr callback)
        {
            m_caller = caller;
            // The function pointer is wrapped in a delegate once, so the native function must stay
            // callable for as long as this object reads.
            m_readCallback = (CallbackDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(callback, typeof(CallbackDelegate));
            // The ZIP reader pulls its input from this object, so all decompression is driven by
            // the callback.
            m_zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(this);
        }

        public ICSharpCode.SharpZipLib.Zip.ZipEntry GetNextEntry()
        {
            // Reading a header may call the callback several times; null means there are no
            // further entries.
            m_entry = m_zipStream.GetNextEntry();
            return m_entry;
        }

        public uint Read(IntPtr buf, uint sz)
        {
            // Reads up to sz decompressed bytes of the current entry into a managed array, which
            // is copied to the native buffer only when something was read; the count is returned,
            // with 0 marking the end of the entry. sz is cast to int for the read.
            byte[] byteArray = new byte[sz];
            int readCount = m_zipStream.Read(byteArray, 0, (int)sz);
            if (readCount > 0)
            {
                System.Runtime.InteropServices.Marshal.Copy(byteArray, 0, buf, (int)sz);
            }
            return (uint)readCount;        
        }

        #region Stream abstract methods implementation
        
        /// <summary>
        /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// 
        /// <returns>
        /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
        /// </returns>
        /// <param name="destination">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="index">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <exception cref="T:System.ArgumentException">The sum of offset and count is larger than the buffer length. </exception>
        /// <exception cref="T:System.ArgumentNullException">buffer is null. </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative. </exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support reading. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
        public override int Read(byte[] destination, int index, int count)
        {
            int nRet = 0;

            // An unmanaged buffer of count bytes is allocated on every call and always freed in
            // finally, even if the callback throws. nRet stays 0 when the callback delivers
            // nothing, and ZipInputStream takes that as end of input.
            IntPtr nativeBuf = System.Runtime.InteropServices.Marshal.AllocHGlobal(count);
            try
            {
                nRet = (int)m_readCallback(m_caller, nativeBuf, (uint)count);
                if (nRet > 0)
                {
                    // Only the nRet bytes reported by the callback are copied into destination at
                    // index, so a short read leaves the rest of destination untouched.
                    System.Runtime.InteropServices.Marshal.Copy(nativeBuf, destination, index, nRet);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(nativeBuf);
            }

            return nRet;
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// 
        /// <returns>
        /// true if the stream supports reading; otherwise, false.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override bool CanRead { get { return true; } }
        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// 
        /// <returns>
        /// true if the stream supports seeking; otherwise, false.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override bool CanSeek { get { return false; } }
        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// 
        /// <returns>
        /// true if the stream supports writing; otherwise, false.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override bool CanWrite { get { return false; } }
        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        /// 
        /// <returns>
        /// A long value representing the length of the stream in bytes.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override long Length { get { return 0; } }
        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        /// 
        /// <returns>
        /// The current position within the stream.
        /// </returns>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override long Position { get { return 0;} set {} }
        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception><filterpriority>1</filterpriority>
        public override void Flush() {}
        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// 
        /// <returns>
        /// The new position within the current stream.
        /// </returns>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"></see> indicating the reference point used to obtain the new position.</param>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override long Seek(long offset, System.IO.SeekOrigin origin) { return 0; }
        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="val">The desired length of the current stream in bytes.</param>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support both writing and seeking, such as if the stream is constructed from a pipe or console output. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override void SetLength(long val) 
        { throw new NotSupportedException("ZipStreamReader SetLength not supported"); }
        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="array">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="T:System.ArgumentException">The sum of offset and count is greater than the buffer length. </exception>
        /// <exception cref="T:System.ArgumentNullException">buffer is null. </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative. </exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support writing. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override void Write(byte[] array, int offset, int count) 
        { throw new NotSupportedException("ZipStreamReader Write not supported");}

        #endregion

    }
}
