/*
 * Writes ZIP archives, optionally split into volume files of at most splitSize bytes each, from
 * files, directory trees, XML documents and strings. The constructor creates the first volume
 * right away through SplittedFileStream. Each add* call then starts a new entry on the shared
 * ZipOutputStream and streams its data in, so entries appear in call order. close, also run by
 * Dispose, finishes the archive and closes the volumes, after which Files still reports the volume
 * names. Errors are raised as PSAZipperException.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace psacontentfile
{
    /// <summary>
    /// Compression Level
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// No compression
        /// </summary>
        None = 0,

        /// <summary>
        /// Normal compression level
        /// </summary>
        Normal = 1,

        /// <summary>
        /// High compression level
        /// </summary>
        High = 2,
    }

	/// <summary>
	/// PSAZipper Exception class
	/// </summary>
    [Serializable()]
	public class PSAZipperException: System.ApplicationException
    {
        /// <summary>
        /// Standard constructor exception
        /// </summary>
        public PSAZipperException()
            : base()
        {
        }

        /// <summary>
        /// Constructor exception with message
        /// </summary>
        /// <param name="message">Exception message</param>
        public PSAZipperException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor exception with message and innerException
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Exception innerException</param>
        public PSAZipperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Protected constructor for serialization
        /// </summary>
        protected PSAZipperException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
	}

    /// <summary>
    /// FileAccessException class
    /// </summary>
    [Serializable()]
    public class FileAccessException : PSAZipperException
    {
        /// <summary>
        /// Standard constructor exception
        /// </summary>
        public FileAccessException()
            : base()
        {
        }

        /// <summary>
        /// Constructor exception with message
        /// </summary>
        /// <param name="message">Exception message</param>
        public FileAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Protected constructor for serialization
        /// </summary>
        protected FileAccessException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Constructor exception with message and innerException
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Exception innerException</param>
        public FileAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    
    /// <summary>
    /// PSAZipper class
    /// </summary>
    public class PSAZipper : IDisposable 
    {
        #region events and fields

        /// <summary>
        /// m_file receives the compressed bytes and splits them into volumes; m_zipstream writes
        /// into it.
        /// </summary>
        private SplittedFileStream    m_file = null;
        /// <summary>
        /// file object pointer
        /// </summary>
        protected ZipOutputStream m_zipstream = null;
        private readonly CompressionLevel    m_compressionLevel;  
        /// <summary>
        /// A value of zero or less disables splitting in SplittedFileStream.doWrite.
        /// </summary>
        private readonly long m_splitSize;                     // in bytes
        /// <summary>
        /// file name of archive
        /// </summary>
        protected string      m_fileName;                      // file name of archive
        /// <summary>
        /// directory of archive
        /// </summary>
        protected string      m_path;
        /// <summary>
        /// extension of archive
        /// </summary>
        protected string      m_ext;

        #endregion

        /// <summary>
        /// Static ctor
        /// </summary>
        static PSAZipper()
        {
            // Runs once before the first PSAZipper is used, so names are written as UTF-8 unless
            // DefaultCodePage is changed; the setting is shared with PSAUnZipper.
            ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = (int)PSAUnZipper.CodePage.UTF8;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="compressionLevel">Compression level</param>
        /// <param name="splitSize">Split size</param>
        public PSAZipper(string path, string fileName, string ext, CompressionLevel compressionLevel, long splitSize)
		{
			m_compressionLevel = compressionLevel;
			m_splitSize = splitSize;
			m_fileName = fileName;
			m_path = path;
			m_ext = ext;
            // The archive file is created in the constructor, so an unwritable path fails here
            // with PSAZipperException.
            open();
		}

		/// <summary>
		/// Кодировка по умолчанию для ZIP-архива
		/// </summary>
		public static int DefaultCodePage
		{
		    get { return ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage; }
		    set { ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = value; }
		}

        /// <summary>
        /// Zip compression level
        /// </summary>
        protected int zipCompression
        {
            get
            {
                // Maps the enum onto Deflater levels: None gives 0, High gives 9, and Normal or
                // any other value gives 5.
                switch (m_compressionLevel)
                {
                    case CompressionLevel.None:
                        return Deflater.NO_COMPRESSION;

                    case CompressionLevel.High:
                        return Deflater.BEST_COMPRESSION;

                    case CompressionLevel.Normal:
                    default:
                        return 5;
                }
            }
        }

        /// <summary>
        /// Create archive
        /// </summary>
        protected void open()
        {
            openStream();
        }

		/// <summary>
		/// Open file
		/// </summary>
        protected void openStream()
		{
			try
			{
				// Releasing a previous stream first finishes any archive this object was already
				// writing.
				close();
				m_file = new SplittedFileStream(m_path, m_fileName, m_ext, m_splitSize);
                m_zipstream = new ZipOutputStream(m_file);
                // The level is set before any entry is added, so it applies to every entry.
                m_zipstream.SetLevel(zipCompression);
			}
			catch( Exception exc )
			{
				if( exc is PSAZipperException )
					throw;
				else
					throw new PSAZipperException(exc.Message, exc);
			}
		}

		/// <summary>
		/// Close file
		/// </summary>
		public void close()
		{
			try
			{
				if(m_zipstream != null)
                {
                    try
                    {
                        // Finish writes the ZIP central directory; without it the volumes hold no
                        // readable archive. The finally block clears the stream and closes the
                        // volumes even if Finish or Close fails, and a second close does nothing
                        // because m_zipstream is already null.
                        m_zipstream.Finish();
                        m_zipstream.Close();
                    }
                    finally
                    {
                        m_zipstream = null;
                        m_file.Close();
                    }
                }
			}
			catch( Exception exc )
			{
				throw new PSAZipperException(exc.Message, exc);
			}
		}

	    /// <summary>
	    /// Archive volume files
	    /// </summary>
	    public string[] Files 
	    { 
	        get 
	        { 
	            // close does not clear m_file, so the volume names stay available after the
	            // archive is finished.
	            return m_file.Files; 
	        } 
	    }

		/// <summary>
		/// Archive directory
		/// </summary>
		public string Path
		{
			get { return m_path; }
		}

		/// <summary>
		/// Archive extension
		/// </summary>
		public string Extension
		{
			get { return m_ext; }
		}

        /// <summary>
        /// File opened
        /// </summary>
        public bool Opened
        {
            // Becomes false after close; the add* methods write through m_zipstream and need this
            // to be true.
            get { return m_zipstream != null; }
        }

		/// <summary>
		/// Add file to archive
		/// </summary>
		/// <param name="arcName">file name in archive</param>
		/// <param name="fileName">file name</param>
        public void addFileToZip(string arcName, string fileName)
		{
		    FileStream f;
		    try
		    {
				try
				{
					// FileShare.ReadWrite lets a file that another process keeps open for writing
					// still be read.
					f =
                        new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				catch (Exception exc)
				{
                    // The outer handler catches this and wraps it again, so callers receive a
                    // PSAZipperException whose InnerException is the FileAccessException.
                    throw new FileAccessException(
						string.Format(@"Unable to access file ""{0}"" for compression, file doesn't exist or is currently in use", fileName),
						exc
                    );
				}
		    }
			    catch( Exception exc )
			    {
				    throw new PSAZipperException(exc.Message, exc);
			    }

			// The stream opened here is disposed once its contents are copied, even when copying
			// fails.
			using (f)
				addFileToZip(arcName, f);
		}

		/// <summary>
		/// Add file to archive
		/// </summary>
		/// <param name="arcName">file name in archive</param>
		/// <param name="f">file stream</param>
        public void addFileToZip(string arcName, FileStream f)
		{
			try
			{
				// CleanName turns the name into ZIP form, for example with forward slashes.
				ZipEntry zipEntry = new ZipEntry(ZipEntry.CleanName(arcName));

				byte[] buf = new byte[32768];

				// Each PutNextEntry begins a new entry after the one before, so entries are
				// written one after another and never interleaved.
				m_zipstream.PutNextEntry( zipEntry );

				// Copies in 32 KB chunks from the stream's current position until Read returns 0.
				while (true)
				{
					int count = f.Read(buf, 0, buf.Length);
					if(count <= 0)
						break;

					m_zipstream.Write(buf, 0, count);
				}
			}
			catch( Exception exc )
			{
				if( exc is PSAZipperException )
					throw;
				else
					throw new PSAZipperException(exc.Message, exc);
			}
		}

		/// <summary>
		/// Add xml to archive
		/// </summary>
		/// <param name="arcName">file name in archive</param>
		/// <param name="doc">document</param>
        public void addXmlToZip(string arcName, XmlDocument doc)
		{
			try
			{
                ZipEntry zipEntry = new ZipEntry(ZipEntry.CleanName(arcName));

			    m_zipstream.PutNextEntry( zipEntry );
                // The document is saved straight into the data of the entry just started.
                doc.Save(m_zipstream);
			}
			catch( Exception exc )
			{
				if( exc is PSAZipperException )
					throw;
				else
					throw new PSAZipperException(exc.Message, exc);
			}
		}

		/// <summary>
		/// Add directory to archive
		/// it really create "directory of directories"
		/// because directories hierarchy always save in certain order
		/// </summary>
		/// <param name="arcName">file name in archive</param>
		/// <param name="dirName">file name</param>
		public void addDirToZip(string arcName, string dirName)
		{
			try
			{
				// A trailing slash makes the name denote a directory; a trailing backslash is also
				// accepted.
				if (!arcName.EndsWith("\\") && !arcName.EndsWith("/"))
					arcName += "/";

                ZipEntry zipEntry = new ZipEntry(ZipEntry.CleanName(arcName)); 
			    
				// The directory bit is ORed into the external attributes, which PSAUnZipper later
				// restores from the central directory.
				zipEntry.ExternalFileAttributes |= (int)FileAttributes.Directory;

			    // The entry gets a header but no data.
			    m_zipstream.PutNextEntry( zipEntry );
			}
			catch( Exception exc )
			{
				if( exc is PSAZipperException )
					throw;
				else
					throw new PSAZipperException(exc.Message, exc);
			}
		}

        private bool isIgnored(string fileName, string[] ignored)
        {
            if (ignored != null && ignored.Length > 0)
            {
                foreach (string i in ignored)
                {
                    // Only whole path strings match, compared case-sensitively, with the length
                    // check as a quick reject. Paths come from Directory.GetFiles/GetDirectories
                    // and include dirName, so the list must hold full paths such as "C:\src\bin"
                    // when dirName is "C:\src".
                    if (i.Length == fileName.Length && String.Compare(fileName, i) == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Add directory contents to archive
        /// </summary>
        /// <param name="arcName">file name in archive</param>
        /// <param name="dirName">file name</param>
        /// <param name="ignored">directory names list which should be ignored will be ignored</param>
        public void addDirContentToZip(string arcName, string dirName, string[] ignored)
        {
            // The directory entry is written before its contents, then its files, then its
            // subdirectories recursively, so parents always precede children in the archive.
            addDirToZip(arcName, dirName);

            foreach (string f in Directory.GetFiles(dirName))
            {
                if (!isIgnored(f, ignored))
                    addFileToZip(System.IO.Path.Combine(arcName, System.IO.Path.GetFileName(f)), f);
            }

            foreach (string d in Directory.GetDirectories(dirName))
            {
                if (!isIgnored(d, ignored))
                    addDirContentToZip(System.IO.Path.Combine(arcName, System.IO.Path.GetFileName(d)), d, ignored);
            }
        }

		/// <summary>
		/// Add string to archive
		/// </summary>
		/// <param name="arcName">file name in archive</param>
		/// <param name="str">input string</param>
        public void addStringToZip(string arcName, string str)
		{
			try
			{
				ZipEntry zipEntry = new ZipEntry(ZipEntry.CleanName(arcName));

				m_zipstream.PutNextEntry(zipEntry);
				// Encoding.UTF8.GetBytes emits no byte order mark; an empty string still yields an
				// entry, just with no data.
				byte[] buf = System.Text.Encoding.UTF8.GetBytes(str);
    			if (buf.Length > 0)
    				m_zipstream.Write(buf, 0, buf.Length);
			}
			catch( Exception exc )
			{
				throw new PSAZipperException(exc.Message, exc);
			}
		}
        #region IDisposable Members

        /// <summary>
        /// Close archive
        /// </summary>
        public void Dispose () 
        {
          // Dispose after close does nothing more, since close skips an already released stream.
          close();
        }

        #endregion
    }
}
