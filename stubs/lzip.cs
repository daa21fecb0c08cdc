// Stands in for the "lzip" native zip plug-in (Asset Store), of which the scripts call decompress_File.
// The work is handed on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

#pragma warning disable CS8981 // the plug-in's class name is all lower case

public class lzip
{
    // Extracts every entry of the zip file zipFile into outFolder (created if missing, existing files
    // overwritten). If FileBuffer is given it holds the zip itself and zipFile is not read, as in the
    // plug-in. progress[0] (if given) receives the number of entries extracted, proc[0] (if given) the
    // number of uncompressed bytes written.
    // Returns 1 on success, -1 if the file is missing or cannot be opened, -2 if it is not a readable zip,
    // -3 if writing the entries failed.
    public static int decompress_File(string zipFile, string outFolder, int[] progress, byte[] FileBuffer, int[] proc)
    {
        if (FileBuffer == null && (string.IsNullOrEmpty(zipFile) || !File.Exists(zipFile)))
        {
            return -1;
        }

        Stream input;
        ZipArchive archive;
        try
        {
            input = FileBuffer != null ? new MemoryStream(FileBuffer, false) : File.OpenRead(zipFile);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return -1;
        }
        try
        {
            archive = new ZipArchive(input, ZipArchiveMode.Read, false);
        }
        catch (InvalidDataException)
        {
            input.Dispose();
            return -2;
        }

        using (archive)
        {
            try
            {
                Directory.CreateDirectory(outFolder);
                archive.ExtractToDirectory(outFolder, true);
            }
            catch (InvalidDataException)
            {
                return -2;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return -3;
            }

            if (progress != null && progress.Length > 0)
            {
                progress[0] = archive.Entries.Count;
            }
            if (proc != null && proc.Length > 0)
            {
                long total = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    total += entry.Length;
                }
                proc[0] = (int)Math.Min(total, int.MaxValue);
            }
        }
        return 1;
    }
}
