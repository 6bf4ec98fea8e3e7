/*
 * Wraps one volume file of a split archive, opening it for reading or creating it for writing, and
 * tracks its size itself so SplittedFileStream can compute offsets and detect volume ends.
 */
using System.IO;

namespace psacontentfile
{
    internal class SplittedFileVolume
    {
        private string m_fileName = null;
        private FileStream m_stream = null;
        /// <summary>
        /// Tracked size: taken from the file on open and raised by Write whenever the position
        /// passes it.
        /// </summary>
        private long m_fileSize;

        public SplittedFileVolume(string fileName)
        {
            m_fileName = fileName;
        }

        public void Close()
        {
            if (m_stream != null)
            {
                m_stream.Close();
                m_stream = null;
            }
        }

        public void Flush()
        {
            if (m_stream != null)
            {
                m_stream.Flush();
            }
        }

        public void OpenRead()
        {
            m_stream = new FileStream(m_fileName, FileMode.Open, FileAccess.Read);
            // A volume opened for reading keeps the size it had when opened.
            m_fileSize = m_stream.Length;
        }

        public void OpenWrite()
        {
            // FileMode.Create truncates an existing file, so a new volume starts at size 0.
            m_stream = new FileStream(m_fileName, FileMode.Create, FileAccess.ReadWrite);
            m_fileSize = m_stream.Length;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
            if (m_stream.Position > m_fileSize)
                m_fileSize = m_stream.Position;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return m_stream.Read(buffer, offset, count);
        }

        public long Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public long Length
        {
            get
            {
                return m_fileSize;
            }
        }

        public bool IsOpened
        {
            get { return m_stream != null; }
        }

        public bool Eof
        {
            // True once the file position reaches the tracked size; SplittedFileStream uses this
            // to continue reading in the next volume.
            get { return Position >= Length; }
        }
    }
}
