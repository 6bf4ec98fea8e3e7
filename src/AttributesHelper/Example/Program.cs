/*
 * Zips a folder into size-limited volumes, prints the volume paths, then reopens those volumes and
 * prints each entry's name, uncompressed size and directory flag. The zipper is closed before its
 * Files list is read, and the unzipper is closed after the listing loop.
 */
using System;
using System.IO;
using psacontentfile;

namespace Example
{
    /// <summary>
    /// Packs a folder into split zip volumes, then lists what the volumes hold
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: Example <folder> <target folder> <split size in bytes>");
                return 1;
            }

            // Resolving the full path first lets an argument like "." still yield a real folder
            // name for the entry prefix.
            string folder = Path.GetFullPath(args[0]);
            string target = args[1];
            Directory.CreateDirectory(target);

            // A non-numeric size argument makes long.Parse throw instead of returning the usage
            // code.
            PSAZipper zipper = new PSAZipper(target, "archive", ".zip", CompressionLevel.Normal, long.Parse(args[2]));
            zipper.addDirContentToZip(Path.GetFileName(folder), folder, null);
            zipper.close();
            string[] volumes = zipper.Files;
            Console.WriteLine("volumes: " + String.Join(", ", volumes));
            // The unzipper is given bare file names, paired with the target folder.
            string[] names = Array.ConvertAll(volumes, Path.GetFileName);

            PSAUnZipper unzipper = new PSAUnZipper();
            unzipper.open(target, names);
            // When toFirstFile returns false, nothing is listed.
            for (bool more = unzipper.toFirstFile(); more; more = unzipper.toNextFile())
                Console.WriteLine("{0}\t{1} bytes{2}", unzipper.currentFileName, unzipper.currentFileUncompressedSize,
                    unzipper.currentFileIsDirectory ? "\tdirectory" : "");
            unzipper.close();
            return 0;
        }
    }
}
