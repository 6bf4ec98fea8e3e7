/*
 * Presents an ordered list of volume files as one continuous, seekable stream for the ZIP reader
 * and writer. A combined position is mapped to a volume by summing the lengths of the volumes
 * before it, and reads that reach the end of one volume continue in the next. In write mode, data
 * that would push the current volume past SplitSize spills into a new volume, named by appending a
 * growing number to the archive name: name+ext, name+ext+1, name+ext+2. Read mode opens exactly
 * the files passed in, in the given order, which must be the order in which they were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace psacontentfile
{
    internal class SplittedFileStream : Stream
    {
        /// <summary>
        /// Volumes in stream order; their lengths, summed, give where each one starts in the
        /// combined stream.
        /// </summary>
        private List<SplittedFileVolume> m_volumes = new List<SplittedFileVolume>();
        private bool m_readMode = false;
        private string m_path = null;
        /// <summary>
        /// Position in the combined stream; each volume keeps its own file position, which
        /// setPosition keeps in step.
        /// </summary>
        private long m_position = 0;
        private string m_filename = null;
        private string m_ext = null;
        /// <summary>
        /// Maximum bytes per volume when writing; 0 means no splitting.
        /// </summary>
        private long m_splitSize = 0;

        public SplittedFileStream(string path, string filename, string ext, long splitSize)
        {
            m_readMode = false;
            m_path = normalizePath(path);
            m_filename = filename;
            m_ext = ext;
            m_splitSize = splitSize;
            // The first volume is created immediately and named without a number.
            openWrite();
        }

        public SplittedFileStream(string path, string[] files)
        {
            m_readMode = true;
            m_path = normalizePath(path);
            try
            {
                // If any file cannot be opened, the volumes opened so far are closed before the
                // exception propagates.
                openRead(files);
            }
            catch
            {
                doClose();
                throw;
            }
        }

	    public string[] Files 
		{
		    get 
		    {
		        // Names in volume order, including volumes added while writing.
		        ArrayList files = new ArrayList();
                foreach (SplittedFileVolume volume in m_volumes)
                {
                    files.Add(volume.FileName);
                }
                return (string[])files.ToArray(typeof(string));
            }
		}

	    public long SplitSize 
	    {
	        get { return m_splitSize; }
	    }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// 
        /// <returns>
        /// true if the stream supports reading; otherwise, false.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override bool CanRead
        {
            // Reading is allowed in both modes, since write-mode volumes are opened with
            // read/write access.
            get { return true; }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// 
        /// <returns>
        /// true if the stream supports seeking; otherwise, false.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override bool CanSeek
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value that determines whether the current stream can time out.
        /// </summary>
        /// 
        /// <returns>
        /// A value that determines whether the current stream can time out.
        /// </returns>
        public override bool CanTimeout
        {
            get { return false; }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// 
        /// <returns>
        /// true if the stream supports writing; otherwise, false.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public override bool CanWrite
        {
            get { return !m_readMode; }
        }

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        /// 
        /// <returns>
        /// A long value representing the length of the stream in bytes.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override long Length
        {
            get
            {
                long ret = 0;
                foreach (SplittedFileVolume volume in m_volumes)
                {
                    // Uses each volume's tracked size, which grows as data is written, so in write
                    // mode Length is the total written so far.
                    ret += volume.Length;
                }
                return ret;
            }
        }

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
        public override long Position
        {
            get
            {
                return m_position;
            }
            set
            {
                setPosition(value);
            }
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception><filterpriority>1</filterpriority>
        public override void Flush()
        {
            // In read mode there is nothing to flush.
            if (!m_readMode)
                doFlush();
        }

        /// <summary>
        /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// 
        /// <returns>
        /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
        /// </returns>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source. </param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream. </param>
        /// <param name="count">The maximum number of bytes to be read from the current stream. </param>
        /// <exception cref="T:System.ArgumentException">The sum of offset and count is larger than the buffer length. </exception>
        /// <exception cref="T:System.ArgumentNullException">buffer is null. </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative. </exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support reading. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return doRead(buffer, offset, count);
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream. </param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream. </param>
        /// <param name="count">The number of bytes to be written to the current stream. </param>
        /// <exception cref="T:System.ArgumentException">The sum of offset and count is greater than the buffer length. </exception>
        /// <exception cref="T:System.ArgumentNullException">buffer is null. </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative. </exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support writing. </exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception><filterpriority>1</filterpriority>
        public override void Write(byte[] buffer, int offset, int count)
        {
            doWrite(buffer, offset, count);
        }

        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        public override void Close()
        {
            doClose();
            base.Close();
        }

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
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    return setPosition(offset);
                case SeekOrigin.End:
                    // Offsets from End are relative to the sum of all volume lengths; the result
                    // is clamped like every other seek.
                    return setPosition(Length + offset);
                case SeekOrigin.Current:
                    return setPosition(m_position + offset);
                default:
                    throw new NotSupportedException();
            }
        }

        public override void SetLength(long value)
        {
            // The combined length follows from the volume files and cannot be set directly.
            throw new NotSupportedException();
        }

        #region helper methods

        /// <summary>
        /// Finds the volume containing m_position by walking cumulative lengths. Example with two
        /// 100-byte volumes: position 150 stops at the second (cumulative 200). A position equal to
        /// the total length never breaks the loop and yields the last volume, where appending
        /// happens. With no volumes it returns null, or throws when raise is true.
        /// </summary>
        private SplittedFileVolume getCurrentVolume(bool raise)
        {
            SplittedFileVolume volume = null;
            long currentOffset = 0;
            for (int i = 0; i < m_volumes.Count; i++)
            {
                volume = m_volumes[i];
                currentOffset += volume.Length;
                if (m_position < currentOffset)
                    break;
            }

            if (raise && volume == null)
                throw new InvalidOperationException("Operation failed. Cannot get current volume in splitted archive!");

            return volume;
        }

        private SplittedFileVolume getNextVolume(SplittedFileVolume fromVolume)
        {
            // Volumes are compared by reference; null comes back for the last volume or for one
            // not in the list.
            int index = m_volumes.IndexOf(fromVolume);
            if (index >= 0 && index < m_volumes.Count - 1)
            {
                return m_volumes[index + 1];
            }
            return null;
        }

        /// <summary>
        /// Gives the combined-stream offset where the volume starts, the sum of the lengths before
        /// it; for the second of two 100-byte volumes, 100.
        /// </summary>
        private long volumeOffset(SplittedFileVolume fromVolume)
        {
            long retVal = 0;
            foreach (SplittedFileVolume volume in m_volumes)
            {
                if (volume == fromVolume)
                    break;
                retVal += volume.Length;
            }
            return retVal;
        }
        #endregion

        private static string normalizePath(string path)
        {
            // Appends a separator unless the path is empty or already ends with one; an empty path
            // stays empty, so names then resolve against the working directory.
            if ((path.Length > 0) && (path[path.Length - 1] != Path.DirectorySeparatorChar) && (path[path.Length - 1] != Path.AltDirectorySeparatorChar))
                path += Path.DirectorySeparatorChar;
            return path;
        }

        #region do methods

        protected long setPosition(long position)
        {
            // Positions are clamped to 0..Length, so a seek beyond the end lands at the end rather
            // than failing; for example, Length 200 and a request of 250 give 200.
            if (position < 0)
                position = 0;
            if (position > Length)
                position = Length;

            m_position = position;
            SplittedFileVolume volume = getCurrentVolume(false);
            // The chosen volume's file position is set to the local offset; with two 100-byte
            // volumes, position 150 puts the second volume at 50.
            if (volume != null)
                volume.Position = m_position - volumeOffset(volume);

            return m_position;
        }

        protected int doRead(byte[] buffer, int offset, int count)
        {
            int readCount = 0;

            // Re-applying the current position selects the right volume and sets its file pointer,
            // so the read starts at m_position wherever that volume's pointer was left.
            setPosition(m_position);
            SplittedFileVolume volume = getCurrentVolume(false);
            if (volume != null)
            {
                readCount = volume.Read(buffer, offset, count);
                if (readCount >= 0)
                {
                    m_position += readCount;
                    // When the volume is exhausted but fewer bytes than asked were read, the rest
                    // comes from the next volume by recursion. m_position now equals the volume's
                    // end, which getCurrentVolume maps to the next volume's start. Example with
                    // 100-byte volumes, position 90 and count 30: 10 bytes come from the first
                    // volume and 20 from the second.
                    if (volume.Eof && count > readCount && getNextVolume(volume) != null)
                    {
                        int nextRead = doRead(buffer, offset + readCount, count - readCount);
                        readCount += nextRead;
                    }
                }
            }

            return readCount;
        }

        protected void doWrite(byte[] buffer, int offset, int count)
        {
            // Zero-length writes return early, so they never create an empty volume.
            if (count == 0)
                return;

            setPosition(m_position);
            // Writing requires a volume; with none, an InvalidOperationException is thrown.
            SplittedFileVolume volume = getCurrentVolume(true);
            int realCount = count;
            long volumePosition = volume.Position;
            // Only the part that fits under SplitSize goes into this volume; for example,
            // SplitSize 100, volume position 90 and count 30 give realCount 10.
            if (SplitSize > 0 && volumePosition + count > SplitSize)
            {
                realCount = (int)(SplitSize - volumePosition);
            }
            volume.Write(buffer, offset, realCount);
            m_position += realCount;
            // The remainder goes to the next volume, created with the next numbered name if
            // needed. In the example, the new volume is name+ext+1, and the recursive call writes
            // the remaining 20 bytes at its start: m_position 100 equals the total length, which
            // maps to the new empty volume at local offset 0.
            if (count > realCount)
            {
                volume = getNextVolume(volume);
                if (volume == null)
                {
                    volume = new SplittedFileVolume(nextFileName());
                    volume.OpenWrite();
                    m_volumes.Add(volume);
                }
                
                doWrite(buffer, offset + realCount, count - realCount);
            }
        }

        protected void doFlush()
        {
            // Flushes every volume, not only the current one, since a single write may have
            // touched several.
            foreach (SplittedFileVolume volume in m_volumes)
            {
                volume.Flush();
            }
        }

        protected void openRead(string[] files)
        {
	        foreach (string file in files) 
	        {
                // Each name is joined to the normalized base path and opened for reading in the
                // order given.
                SplittedFileVolume volume = new SplittedFileVolume(Path.Combine(m_path, file));
	            volume.OpenRead();
	            m_volumes.Add(volume);
	        }
        }

        protected void openWrite()
        {
            SplittedFileVolume volume = new SplittedFileVolume(nextFileName());
            volume.OpenWrite();
            m_volumes.Add(volume);
        }

        protected void doClose()
        {
            // SplittedFileVolume.Close skips volumes without an open file, so closing twice is
            // harmless.
            foreach (SplittedFileVolume volume in m_volumes)
            {
                volume.Close();
            }
        }

        #endregion

	    /// <summary>
	    /// Volume 0 is path + filename + ext, and later volumes append their index after ext; for
	    /// example, filename "arc" and ext ".zip" give "arc.zip", "arc.zip1", "arc.zip2".
	    /// </summary>
	    private string generateFileName(int count)
        {
            if (count > 0)
                return Path.Combine(m_path, string.Format("{0}{1}{2}", m_filename, m_ext, count));
            return Path.Combine(m_path, m_filename) + m_ext;
        }

	    protected string nextFileName()
	    {
	        // The next index is the current volume count, so names follow creation order.
	        return generateFileName(m_volumes.Count);
	    }
    }
}
