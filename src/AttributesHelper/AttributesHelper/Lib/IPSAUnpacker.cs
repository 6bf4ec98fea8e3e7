using System;

namespace psacontentfile
{
    /// <summary>
    /// Callback used for delivery start volume name notification
    /// </summary>
    /// <param name="volumName">Current volume name</param>
    public delegate void BeginEndVolumeDelegate(string volumName);

	/// <summary>
    /// IPSAUnpacker interface
    /// </summary>
    public interface IPSAUnpacker
	{
		/// <summary>
		/// is archive opened flag
		/// </summary>
		bool opened { get; }

        /// <summary>
        /// Open file for unpacking
        /// </summary>
        /// <param name="path">files path</param>
        /// <param name="files">files name</param>
        void open(string path, string[] files);

		/// <summary>
		/// Close file
		/// </summary>
		void close();

		/// <summary>
		/// Move file pointer to first file
		/// </summary>
		bool toFirstFile();

		/// <summary>
		/// Move file pointer to next file
		/// </summary>
		bool toNextFile();

		/// <summary>
		/// Current file name
		/// </summary>
		string currentFileName { get; }

		/// <summary>
		/// Size of data in current file
		/// </summary>
		long currentFileUncompressedSize { get; }

        /// <summary>
        /// Current file modification time
        /// </summary>
        System.DateTime currentFileModificationTime { get; }

        /// <summary>
        /// Is current file directory flag
        /// </summary>
        bool currentFileIsDirectory { get; }

		/// <summary>
		/// Read data from current file
		/// </summary>
		/// <param name="buf">buffer</param>
		/// <returns>number of bytes that was read</returns>
		long read(byte[] buf);
	}
}
