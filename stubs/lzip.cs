// Stands in for the "lzip" native zip plug-in (Asset Store), of which the scripts call decompress_File.
// The work is handed on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

#pragma warning disable CS8981 // the plug-in's class name is all lower case

public class lzip
{
    // Extracts every entry of zipFile into outFolder (created if missing, existing files overwritten).
    // Returns 1 on success, -1 if the file is missing, -2 if it is not a readable zip or cannot be written out.
    public static int decompress_File(string zipFile, string outFolder, int[] progress, byte[] FileBuffer, int[] proc)
    {
        if (!File.Exists(zipFile))
        {
            return -1;
        }
        try
        {
            Directory.CreateDirectory(outFolder);
            ZipFile.ExtractToDirectory(zipFile, outFolder, true);
            return 1;
        }
        catch (Exception e) when (e is InvalidDataException || e is IOException || e is UnauthorizedAccessException)
        {
            return -2;
        }
    }
}
