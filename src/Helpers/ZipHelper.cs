/*
 * Builds a zip archive of a directory, replacing any archive already at the target path.
 */
using System.IO.Compression;

namespace IXTEREN.Lib.Gmud.Helpers
{
    public static class ZipHelper
    {
        public static void CreateZipFromDirectory(string sourceDirectory, string destinationZipFilePath)
        {
            // Delete the file if it exists
            if (File.Exists(destinationZipFilePath))
            {
                File.Delete(destinationZipFilePath);
            }
            // The final true puts entries under the source folder's name, for example dir/a.txt
            // rather than a.txt.
            ZipFile.CreateFromDirectory(sourceDirectory, destinationZipFilePath, CompressionLevel.Optimal, true);

        }

    }
}
