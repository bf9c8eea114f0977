using System.IO;
using System.IO.Compression;

namespace aqua.Utils
{
    /// <summary>
    /// Zip archives of whole folders.
    /// </summary>
    public class CompressionHelper
    {
        /// <summary>
        /// Extracts every entry of the zip into the directory.
        /// </summary>
        public static void ExpandFilesFromZip(string directory, byte[] zipData)
        {
            using (ZipArchive _Archive = new ZipArchive(new MemoryStream(zipData)))
            {
                _Archive.ExtractToDirectory(directory);
            }
        }

        /// <summary>
        /// Zips every file under the directory, named by its path relative to it.
        /// </summary>
        public static byte[] CompressAllFiles(string directory)
        {
            string _Base = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            MemoryStream _Stream = new MemoryStream();
            using (ZipArchive _Archive = new ZipArchive(_Stream, ZipArchiveMode.Create))
            {
                foreach (string _File in Directory.GetFiles(_Base, "*", SearchOption.AllDirectories))
                {
                    _Archive.CreateEntryFromFile(_File, _File.Substring(_Base.Length).Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
            return _Stream.ToArray();
        }
    }
}
