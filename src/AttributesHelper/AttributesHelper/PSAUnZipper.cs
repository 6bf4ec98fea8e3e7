/*
 * Reads ZIP archives, which may be split across several volume files, and tar or gzipped tar
 * archives, all through the IPSAUnpacker cursor: open, move with toFirstFile/toNextFile or
 * locateFile, query the current* properties, then read. For ZIP, open reads the central directory
 * once into a list of EntryLocator records. Every later move seeks the shared ZipInputStream to a
 * stored offset and reads the header there, so entries can be visited in any order and found by
 * name. PSAUnZipper adds XML reading and extraction of one file or a whole archive folder,
 * checking that targets stay inside the destination. PSAUnTar only moves forward, and failures
 * surface as PSAUnZipperException wrapping the original exception.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using System.IO;
using System.Collections.Generic;

namespace psacontentfile
{
	/// <summary>
	/// PSAUnzipper Exception class
	/// </summary>
	[Serializable()]
	public class PSAUnZipperException: System.ApplicationException
	{
		/// <summary>
		/// Standard constructor exception
		/// </summary>
		public PSAUnZipperException() : base()
		{
		}

		/// <summary>
		/// Constructor exception with message
		/// </summary>
		/// <param name="message">Exception message</param>
		public PSAUnZipperException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructor exception with message and innerException
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="innerException">Exception innerException</param>
		public PSAUnZipperException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Protected constructor for serialization
		/// </summary>
        protected PSAUnZipperException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
			: base(info, context)
		{
		}
	}

    /// <summary>
    /// PSAUnZipper class
    /// </summary>
    public sealed class PSAUnZipper : IPSAUnpacker
    {
        /// <summary>
        /// Remembers where one central-directory entry's header lies, together with its external
        /// attributes and name, so the entry can later be reached by seeking rather than by
        /// scanning the stream.
        /// </summary>
        private class EntryLocator
        {
            private readonly long m_position = 0;
            /// <summary>
            /// Allow get position of entry in stream
            /// </summary>
            public long Position
            {
                get { return m_position; }
            }

            private readonly int m_extAttributes;
            /// <summary>
            /// Allow get external attributes of entry in stream
            /// </summary>
            public int ExtAttributes
            {
                get { return m_extAttributes; }
            }

            private readonly string m_name = null;
            /// <summary>
            /// Allow get name of entry in stream
            /// </summary>
            public string Name
            {
                get { return m_name; }
            }

            public EntryLocator(long position, int extAttributes, string name)
            {
                // A null or empty name throws here; during open that failure is wrapped into
                // PSAUnZipperException and the archive is closed again.
                if (String.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name");

                m_position = position;
                m_extAttributes = extAttributes;
                m_name = name;
            }
        }

	    /// <summary>
        /// Код страницы
        /// </summary>
        public enum CodePage : int
        {
            /// <summary>
            /// ANSI текущей системы
            /// </summary>
            ANSI = 0,

            /// <summary>
            /// Кодировка UTF-8
            /// </summary>
            UTF8 = 65001
        }

	    /// <summary>
        /// Кодировка по умолчанию для ZIP-архива
        /// </summary>
        public static int DefaultCodePage 
        {
            // ZipConstants.DefaultCodePage is a static library setting, so changing it here also
            // affects PSAZipper and every archive decoded or written afterwards in the process.
            get { return ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage; }	
            set { ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = value; }
        }

        #region events and fields

        /// <summary>
        /// Locators kept in central-directory order; m_currentEntryIndex indexes into this list,
        /// with -1 meaning no entry is selected yet.
        /// </summary>
        private readonly ArrayList  m_entriesLocators = new ArrayList();
        private int                 m_currentEntryIndex = -1;

        /// <summary>
        /// m_zipstream reads from m_file; both are created together in open and released together
        /// in closeFile, while m_entry holds the header read for the selected entry.
        /// </summary>
        private ZipInputStream      m_zipstream = null;
        private SplittedFileStream  m_file = null;
        private ICSharpCode.SharpZipLib.Zip.ZipEntry m_entry = null;

        #endregion

        private void scanEntries()
        {
            // Clearing first keeps a reopened archive from inheriting the locators of the previous
            // one.
            m_entriesLocators.Clear();
            // The loop ends when the library returns null after the last central entry; an archive
            // without entries leaves the list empty, so toFirstFile returns false.
            ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = m_zipstream.GetFirstCentralZipEntry();
            while (zipEntry != null)
            {
                m_entriesLocators.Add(new EntryLocator(zipEntry.Offset, 
                    zipEntry.ExternalFileAttributes, zipEntry.Name));
                zipEntry = m_zipstream.GetNextCentralZipEntry();
            }
        }
                

        /// <summary>
        /// is archive opened flag
        /// </summary>
        public bool opened
        {
            get
            {
                // The volume stream is the marker: it exists only between a successful open and
                // close.
                return (m_file != null);
            }
        }


        /// <summary>
        /// Open file for unpacking
        /// </summary>
        /// <param name="file">file name</param>
        public void open(string file)
        {
            // Example: "C:\data\pack.zip" becomes path "C:\data" and the one-volume list
            // ["pack.zip"].
            string path = Path.GetDirectoryName(file);
            string[] fn = new string[] { Path.GetFileName(file) };
            open(path, fn);
        }

        /// <summary>
        /// Open file for unpacking
        /// </summary>
        /// <param name="path">files path</param>
        /// <param name="files">files name</param>
        public void open(string path, string[] files)
        {
            // Without an explicit code page, entry names are decoded as UTF-8 (65001).
            open(path, files, CodePage.UTF8);
        }

        /// <summary>
        /// Open file with code page for unpacking
        /// </summary>
        /// <param name="path">files path</param>
        /// <param name="files">files name</param>
        /// <param name="codePage">code page</param>
        public void open(string path, string[] files, CodePage codePage)
        {
            open(path, files, (int)codePage);
        }

        /// <summary>
        /// Open file with code page for unpacking
        /// </summary>
        /// <param name="path">files path</param>
        /// <param name="files">files name</param>
        /// <param name="codePage">code page</param>
        public void open(string path, string[] files, int codePage)
        {
            try
            {
                // The code page must be set before the stream is created and the central directory
                // is scanned, because names are decoded during scanEntries.
                ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = codePage;
                // Any archive already open is released first, which also resets the cursor, so one
                // instance can be reused for another archive.
                close();

                m_file = new SplittedFileStream(path, files);
                m_zipstream = new ZipInputStream(m_file);

                scanEntries();
            }
            catch (Exception exc)
            {
                // Closing on failure releases volumes opened before the error; an existing
                // PSAUnZipperException is rethrown unchanged, and anything else is wrapped with
                // its message kept.
                close();
                if (exc is PSAUnZipperException)
                    throw;
                else
                    throw new PSAUnZipperException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Close file
        /// </summary>
        public void close()
        {
            m_currentEntryIndex = -1;
            closeFile();
        }

        private void closeFile()
        {
            try
            {
				// The ZIP stream is closed before the volume stream it reads from, and each field
				// is nulled so that a second close does nothing.
				if( m_zipstream != null )
				{
					m_zipstream.Close();
					m_zipstream = null;
				}

                if(m_file != null)
                {
                    m_file.Close();
                    m_file = null;
                }
            }
            catch (Exception exc)
            {
                if (exc is PSAUnZipperException)
                    throw;
                else
                    throw new PSAUnZipperException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Move file pointer to first file
        /// </summary>
        public bool toFirstFile()
        {
            // Entries are reached by seeking to stored offsets, so rewinding only means moving the
            // index back before the first entry.
            m_currentEntryIndex = -1;
            return toNextFile();
        }



        /// <summary>
        /// Move file pointer to next file
        /// </summary>
        public bool toNextFile()
        {
            try
            {
                // The previous entry is dropped first, so running past the end or a failed header
                // read leaves no stale entry for the current* properties.
                m_entry = null;

                m_currentEntryIndex++;

                // Past the last locator the method returns false and the index stays beyond the
                // end, so further calls keep returning false until toFirstFile or locateFile moves
                // the cursor.
                if (m_currentEntryIndex >= m_entriesLocators.Count)
                    return false;

                EntryLocator el = (EntryLocator)m_entriesLocators[m_currentEntryIndex];

                // The stored offset is a position in the combined volume stream;
                // SplittedFileStream maps it to the right volume file and local offset.
                m_zipstream.Position = el.Position;
                m_entry = m_zipstream.GetNextEntry(false);

                if (m_entry != null)
                {
                    // The local header just read does not carry the external attributes, so the
                    // value saved from the central directory by scanEntries is copied onto the
                    // entry.
                    m_entry.ExternalFileAttributes = el.ExtAttributes;
                    return true;
                }

                return false;
            }

            catch (Exception exc)
            {
                if (exc is PSAUnZipperException)
                    throw;
                else
                    throw new PSAUnZipperException(exc.Message, exc);
            }
        }

		/// <summary>
		/// Current file name
		/// </summary>
		public string currentFileName
		{
			// The current* properties all read m_entry, so they need a preceding toFirstFile,
			// toNextFile or locateFile that returned true; otherwise m_entry is null.
			get { return m_entry.Name; }
		}

		/// <summary>
		/// Size of data in current file
		/// </summary>
		public long currentFileUncompressedSize
		{
			get { return m_entry.Size; }
		}

        /// <summary>
        /// Current file modification time
        /// </summary>
        public System.DateTime currentFileModificationTime
        {
            get { return m_entry.DateTime; }
        }

        /// <summary>
        /// Is current file directory flag
        /// </summary>
        public bool currentFileIsDirectory
        {
            get { return m_entry.IsDirectory; }
        }

        /// <summary>
        /// Read data from current file
        /// </summary>
        /// <param name="buf">buffer</param>
        /// <returns>number of bytes that was read</returns>
        public long read(byte[] buf)
        {
            try
            {
                int totalBytesRead = 0;
                // ZipInputStream may return fewer bytes than asked, so reading repeats until the
                // buffer is full or the entry is exhausted. A result below buf.Length therefore
                // marks the end of the current entry, and 0 means nothing was left. Example: 10000
                // bytes left and a 4096-byte buffer give 4096, 4096, 1808, then 0.
                while (buf.Length > totalBytesRead)
                {
                    int bytesRead = m_zipstream.Read(buf, totalBytesRead, buf.Length - totalBytesRead);
                    if (bytesRead <= 0)
                        break;
                    totalBytesRead += bytesRead;
                }
                return totalBytesRead;
            }
            catch (Exception exc)
            {
                throw new PSAUnZipperException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Читает данные из файла в текущем архиве и трактует его как *.xml
        /// </summary>
        /// <returns>Документ XML</returns>
        /// <exception cref="PSAUnZipperException">Архив не открыт</exception>
        /// <exception cref="PSAUnZipperException">Ошибка в формате содержания файла</exception>
        public XmlDocument readXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The document is parsed as UTF-8 from the remaining data of the selected entry,
                // so an entry must be selected first; parse errors also surface as
                // PSAUnZipperException.
                doc.Load(new StreamReader(m_zipstream, System.Text.Encoding.UTF8));
                return doc;
            }
            catch (Exception exc)
            {
                throw new PSAUnZipperException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Finds reguired file in archive and makes it 'current file'
        /// </summary>
        /// <param name="fileName">File name to find</param>
        /// <param name="iCaseSensitivity">Case sensitive search</param>
        /// <returns>Is file found</returns>
        public bool locateFile(string fileName, bool iCaseSensitivity)
        {
            // Archive names use '/', so "dir\a.xml" is searched as "dir/a.xml". The first locator
            // whose name matches wins; with iCaseSensitivity false the comparison ignores case.
            fileName = fileName.Replace('\\', '/');

            for (int i = 0; i < m_entriesLocators.Count; i++)
            {
                EntryLocator el = (EntryLocator)m_entriesLocators[i];

                if (String.Compare(el.Name, fileName, !iCaseSensitivity) == 0)
                {
                    // The stream's entry state is reset before repositioning, and then the header
                    // at the stored offset is read as in toNextFile.
                    m_zipstream.ResetEntry();
                    m_zipstream.Position = el.Position;
                    m_entry = m_zipstream.GetNextEntry(false);
                    // When no header can be read, the cursor index stays where it was, but m_entry
                    // is now null.
                    if (m_entry == null)
                        return false;

                    // On success the cursor moves to this entry, so a following toNextFile
                    // continues with the next entry in central-directory order.
                    m_currentEntryIndex = i;
                    m_entry.ExternalFileAttributes = el.ExtAttributes;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find and open specified file for read access
        /// </summary>
        /// <param name="arcName">File name stored in file archive</param>
        /// <returns>Opened stream</returns>
        public Stream GetFileStream(string arcName)
        {
            // The lookup is case-sensitive.
            if (!locateFile(arcName, true))
                throw new PSAUnZipperException("Unable to find file '" + arcName + "' in archive");

            // The returned stream is this object's own ZIP stream, positioned at the entry's data.
            // It stays owned here, and any later cursor move or close changes what it reads.
            return m_zipstream;
        }

        private void ExtractToFile(string destFile)
        {
            // Name and directory flag are captured up front so the error message can report them.
            bool isDir = currentFileIsDirectory;
            string fileName = currentFileName;

            try
            {
                // FileMode.Create overwrites an existing destination. Data is copied in 4 KB
                // chunks until read returns 0, which happens at the end of the entry.
                using (FileStream fs = new FileStream(destFile, FileMode.Create))
                {
                    byte[] buf = new byte[4096];
                    for (long bytesRead; (bytesRead = read(buf)) > 0; )
                        fs.Write(buf, 0, (int)bytesRead);
                }
            }
            catch (Exception exc)
            {
                throw new PSAUnZipperException(String.Format("{0} '{1}' extract error", 
                    isDir ? "Directory" : "File", fileName), exc);
            }
        }

        /// <summary>
        /// Extract specified file from archive
        /// </summary>
        /// <param name="arcName">File name stored in file archive</param>
        /// <param name="destFile">Extract destination file path</param>
        public void ExtractToFile(string arcName, string destFile)
        {
            // The archive name must match exactly, including case.
            if (!locateFile(arcName, true))
                throw new PSAUnZipperException("Unable to find file '" + arcName + "' in archive");

            ExtractToFile(destFile);
        }

        /// <summary>
        /// Extract all files of specifed directory in archive
        /// </summary>
        /// <param name="arcName">Archive file name</param>
        /// <param name="targetPath">Extract destination directory</param>
        /// <returns>Extracted files</returns>
        public string[] ExtractDir(string arcName, string targetPath) { return ExtractDir(arcName, targetPath, null); }
        
        /// <summary>
        /// Extract all files of specifed directory in archive
        /// </summary>
        /// <param name="arcName">Archive file name</param>
        /// <param name="targetPath">Extract destination directory</param>
        /// <param name="ignoreNames">If file name which have to extract ends with string from 
        /// this list extraction for that file will be skipped</param>
        /// <returns>Extracted files</returns>
        public string[] ExtractDir(string arcName, string targetPath, string[] ignoreNames)
        {
            // Both lists are kept so that a failure can undo the work: extracted files are deleted
            // and newly created directories removed.
            List<string> extractedFiles = new List<string>();
            List<string> newDirs = new List<string>();

            try
            {
                // The whole mapping is built before anything is written, so an entry that would
                // land outside targetPath aborts the call with nothing extracted.
                Hashtable filesToExtract = filesOfDir(arcName, targetPath);

                foreach (string fileInArc in filesToExtract.Keys)
                {
                    string destFile = (string)filesToExtract[fileInArc];

                    if (ignoreNames != null)
                    {
                        int i;
                        // A destination is skipped when it ends with any of the ignore strings,
                        // compared case-sensitively; for example, ignore ".tmp" skips "out\a.tmp".
                        for (i = ignoreNames.Length - 1; i >= 0; --i)
                            if (destFile.EndsWith(ignoreNames[i])) break;
                        if (i >= 0) continue;
                    }

                    string destDir = Path.GetDirectoryName(destFile);

                    // Only directories created here are recorded, so rollback never removes a
                    // directory that existed before.
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                        newDirs.Add(destDir);
                    }

                    // Directory entries end with '/'. Their folder has just been created, and
                    // there is no data to copy.
                    if (fileInArc.EndsWith("/")) continue;
                    ExtractToFile(fileInArc, destFile);

                    extractedFiles.Add(destFile);
                }
            }
            catch
            {
                // Rollback deletes the extracted files, then the new directories in reverse
                // creation order. Directory.Delete removes only empty directories, and cleanup
                // errors are swallowed so the original exception is what gets rethrown.
                foreach (string f in extractedFiles)
                    try { File.Delete(f); }
                    catch { }

                extractedFiles.Clear();

                newDirs.Reverse();
                foreach (string d in newDirs)
                    try { Directory.Delete(d); }
                    catch { }

                throw;
            }

            // The array holds destination paths of extracted files only; skipped names and
            // directory entries are left out, and Hashtable order is not archive order.
            return extractedFiles.ToArray();
        }


        /// <summary>
        /// Build file path translations for extracting specified dir from archive
        /// </summary>
        /// <param name="arcName">Archive file name</param>
        /// <param name="targetPath">Extract destination directory path</param>
        /// <returns>Hashtables table with original file names stored in archive as the key 
        /// and translated file names as the value of each entry</returns>
        public Hashtable filesOfDir(string arcName, string targetPath)
        {
            // Keys are archive names and values are destination paths; two entries with the same
            // name make Hashtable.Add throw.
            Hashtable files = new Hashtable();

            for (int i = 0; i < m_entriesLocators.Count; i++)
            {
                EntryLocator el = (EntryLocator)m_entriesLocators[i];
                // Names become platform paths before matching, so arcName must use the platform
                // separator.
                string fn = el.Name.Replace('/', Path.DirectorySeparatorChar);

                // The name must be longer than arcName plus a separator and start with them,
                // ignoring case, so the folder entry itself is excluded. Example on Windows:
                // arcName "data" and entry "Data/img/a.png" give fn "Data\img\a.png"; its prefix
                // "Data\" matches, and destFile becomes targetPath + "\img\a.png".
                if (fn.Length > arcName.Length + 1 && 
                    String.Compare(fn.Substring(0, arcName.Length + 1), arcName + Path.DirectorySeparatorChar, true) == 0)
                {
                    string destFile = targetPath + fn.Substring(arcName.Length);
                    // A name containing ".." can resolve above targetPath; such an entry fails the
                    // whole call.
                    if (!isInsideDir(targetPath, destFile))
                        throw new PSAUnZipperException("File '" + el.Name + "' points outside of the target directory");
                    files.Add(el.Name, destFile);
                }
            }

            return files;
        }

        private static bool isInsideDir(string targetPath, string destFile)
        {
            // The base directory is resolved with a trailing separator, so a sibling such as
            // "C:\outX" is not taken as lying inside "C:\out". Example: targetPath "C:\out" and
            // destFile "C:\out\..\x" resolve to "C:\out\" and "C:\x", and the check fails. The
            // comparison ignores case.
            string baseDir = Path.GetFullPath(targetPath + Path.DirectorySeparatorChar);
            if (baseDir[baseDir.Length - 1] != Path.DirectorySeparatorChar)
                baseDir += Path.DirectorySeparatorChar;
            return Path.GetFullPath(destFile).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// PSAUnTar class
    /// </summary>
    public sealed class PSAUnTar : IPSAUnpacker
	{
		#region events and fields
		/// <summary>
		/// m_tarstream reads from m_file, either directly or through a gzip decompressor chosen by
		/// m_isGzipped; m_entry is the header most recently read.
		/// </summary>
		private TarInputStream	m_tarstream = null;
        private SplittedFileStream  m_file = null;
        private readonly bool   m_isGzipped;
        private TarEntry        m_entry = null;
		#endregion

		/// <summary>
		/// create an instance
		/// </summary>
		/// <param name="isGzipped">is file gzipped</param>
		public PSAUnTar(bool isGzipped)
		{
			m_isGzipped = isGzipped;
		}

		/// <summary>
		/// is archive opened flag
		/// </summary>
		public bool opened
		{
			get
			{
				return ( m_file != null );
			}
		}

        /// <summary>
        /// Open file for unpacking
        /// </summary>
        /// <param name="path">files path</param>
        /// <param name="files">files name</param>
        public void open(string path, string[] files)
        {
            try
            {
				// Any archive already open is released first.
				close();

                m_file = new SplittedFileStream(path, files);

				// With gzip, the tar reader sees decompressed bytes; the choice is fixed at
				// construction.
				if( m_isGzipped )
				{
					GZipInputStream gzstream = new GZipInputStream(m_file);
					m_tarstream = new TarInputStream(gzstream);
				}
				else
				{
						m_tarstream = new TarInputStream(m_file);
				}

            }
            catch( Exception exc )
            {
				if( exc is PSAUnZipperException )
					throw;
				else
					throw new PSAUnZipperException(exc.Message, exc);
			}
		}

		/// <summary>
		/// Close file
		/// </summary>
		public void close()
		{	
			closeFile();
		}

        private void closeFile()
        {
			try
			{
				// The tar stream is closed before the volume stream, and each field is nulled so
				// that a repeated close does nothing.
				if( m_tarstream != null )
				{
					m_tarstream.Close();
					m_tarstream = null;
				}

                if(m_file != null)
                {
                    m_file.Close();
                    m_file = null;
                }
			}
			catch( Exception exc )
			{
				if( exc is PSAUnZipperException )
					throw;
				else
					throw new PSAUnZipperException(exc.Message, exc);
			}
        }

		/// <summary>
		/// Move file pointer to first file
		/// </summary>
		public bool toFirstFile()
		{
			// Tar entries are read forward only, so this just reads the next header; called right
			// after open, it yields the first entry.
			return toNextFile();
		}

		/// <summary>
		/// Move file pointer to next file
		/// </summary>
		public bool toNextFile()
		{
			try
			{
				m_entry = null;

				// At the end of the archive GetNextEntry gives null, which turns into false and
				// leaves no current entry.
				m_entry = m_tarstream.GetNextEntry();

				if( m_entry != null )
					return true;

				return false;
			}
			catch( Exception exc )
			{
				if( exc is PSAUnZipperException )
					throw;
				else
					throw new PSAUnZipperException(exc.Message, exc);
			}
		}

		/// <summary>
		/// Current file name
		/// </summary>
		public string currentFileName
		{
			// As with the ZIP reader, the current* properties need a preceding successful move,
			// since they read m_entry.
			get { return m_entry.Name; }
		}

		/// <summary>
		/// Size of data in current file
		/// </summary>
		public long currentFileUncompressedSize
		{
			get { return m_entry.Size; }
		}

        /// <summary>
        /// Current file modification time
        /// </summary>
        public System.DateTime currentFileModificationTime
        {
            get { return m_entry.ModTime; }
        }

        /// <summary>
        /// Is current file directory flag
        /// </summary>
        public bool currentFileIsDirectory
        {
            get { return m_entry.IsDirectory; }
        }

		/// <summary>
		/// Read data from current file
		/// </summary>
		/// <param name="buf">buffer</param>
		/// <returns>number of bytes that was read</returns>
		public long read(byte[] buf)
        {
            try
            {
                int totalBytesRead = 0;
                // This is the same fill loop as the ZIP reader; the tar stream stops at the end of
                // the current entry, so a short result marks that end.
                while (buf.Length > totalBytesRead)
                {
                    int bytesRead = m_tarstream.Read(buf, totalBytesRead, buf.Length - totalBytesRead);
                    if (bytesRead <= 0)
                        break;
                    totalBytesRead += bytesRead;
                }
                return totalBytesRead;
            }
            catch (Exception exc)
            {
                throw new PSAUnZipperException(exc.Message, exc);
            }
		}
	}
}
