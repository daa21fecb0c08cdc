/*
 * Reads and writes session archives in the app's persistent data. It sorts archives by whether
 * they hold a .mmmcore or .mmmfinal entry, rebuilds an archive around a newly serialized Session
 * while copying its media, and extracts a session archive into the .v1Sessions folder. After
 * extraction, each .mmmfinal there is deserialized and its matching encrypted file is decrypted
 * with a key derived from the session name. The result is unzipped into the same folder and the
 * temporary files are deleted.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

public static class TorradorFileHandler {
    private static string version1PathSuffix = ".v1Sessions";
    
    /// <summary>
    /// "2" for an archive holding a .mmmcore or .mmmfinal, "1" for an old archive without, "0" for no archive
    /// </summary>
    public static string GetFileMajorVersion(string path) {
        // Any failure to open the path as a zip, including a missing file, gives "0".
        try {
            using(ZipArchive archive = ZipFile.OpenRead(path)) {
                return archive.Entries.Any(entry => IsSessionDescription(entry.FullName)) ? "2" : "1";
            }
        }
        catch(Exception e) {
            Debug.Log("Not a session archive: " + path + " (" + e.Message + ")");
            return "0";
        }
    }

    /// <summary>
    /// writes newFile with data as its .mmmcore and the media (all other entries) of oldFile
    /// </summary>
    public static bool WriteNewFileWithDataAndMediaFrom(Session data, string oldFile, string newFile) {
        try {
            using(ZipArchive oldArchive = ZipFile.OpenRead(oldFile))
            using(ZipArchive newArchive = new ZipArchive(File.Create(newFile), ZipArchiveMode.Create)) {
                // The core entry is named after the new file, so newFile b.zip gets the entry
                // b.mmmcore.
                using(Stream core = newArchive.CreateEntry(Path.GetFileNameWithoutExtension(newFile) + ".mmmcore").Open()) {
                    new BinaryFormatter().Serialize(core, data);
                }
                // Old .mmmcore and .mmmfinal entries are left out, so the new archive holds one
                // session description.
                foreach(var entry in oldArchive.Entries.Where(e => !IsSessionDescription(e.FullName))) {
                    using(Stream source = entry.Open())
                    using(Stream target = newArchive.CreateEntry(entry.FullName).Open()) {
                        source.CopyTo(target);
                    }
                }
            }
            return true;
        }
        catch(Exception e) {
            Debug.LogError("Writing " + newFile + " failed: " + e.Message);
            return false;
        }
    }

    private static bool IsSessionDescription(string entryName) {
        string ext = Path.GetExtension(entryName);
        // The comparison is exact and case-sensitive, so an entry ending in .MMMCORE does not
        // count.
        return ".mmmcore".Equals(ext) || ".mmmfinal".Equals(ext);
    }

    public static bool UnzipTemporaryFile(string sourcefile, bool version1 = false) {
        string folderpath = Application.persistentDataPath + "/" + version1PathSuffix;
        if(!Directory.Exists(folderpath)) {
            Directory.CreateDirectory(folderpath);
        }
        int[] status = new int[1];
        int unzipstatus = lzip.decompress_File(sourcefile, folderpath, status, null, null);
        Debug.Log("Tried to unzip session to " + folderpath + "");
        Debug.Log("unzipstatus: " + unzipstatus);
        if(unzipstatus != 1) {
            return false;
        }
        return version1 || HandleNewFinalizedSessions(); // an old file has no finalized parts
    }

    private static bool HandleNewFinalizedSessions() {
        string folderpath = Application.persistentDataPath + "/" + version1PathSuffix;
        string[] finalFiles =FileManagement.ListFiles(folderpath,true,false);
        foreach(var file in finalFiles) {
            if(".mmmfinal".Equals(Path.GetExtension(file))) {
                var trueFilePath = folderpath + "/" + file;

                var sdBinary = new BinaryFormatter { Binder = new SessionBinder() };
                FinalSessionDescription finalStat;
                using(var fileStream = File.Open(trueFilePath, FileMode.Open)) {
                    finalStat =(FinalSessionDescription)sdBinary.Deserialize(fileStream);
                }

                // The key is the UTF-32 bytes of the session name followed by a fixed suffix.
                var key = Encoding.UTF32.GetBytes(finalStat.Name + "KEY_SUFFIX_PLACEHOLDER");
                var filename = Path.GetFileNameWithoutExtension(file);
                // For x.mmmfinal, x.mmmmm is decrypted into x.mmmmmm, which is then unzipped into
                // the same folder.
                DecryptSession(folderpath + "/" + filename + ".mmmmm", key);
                int[] status = new int[1];
                int unzipstatus = lzip.decompress_File(folderpath + "/" + filename + ".mmmmmm", folderpath, status, null, null);
                Debug.Log("Tried to unzip session to " + folderpath + "");
                Debug.Log("unzipstatus: " + unzipstatus);
                // Stops at the first inner archive that fails, leaving later .mmmfinal files and
                // this one's temporary files in place.
                if(unzipstatus != 1) {
                    return false;
                }
                CleanUpFinalizeTempFiles(folderpath + "/" + filename);
            }
        }
        return true;
    }

    private static void CleanUpFinalizeTempFiles(string name) {
        // File.Delete does not throw for a file that does not exist, so any of these that are
        // absent are simply skipped.
        File.Delete(name + ".torrador");
        File.Delete(name + ".mmmfinal");
        File.Delete(name + ".mmmmm");
        File.Delete(name + ".mmmmmm");
    }

    private static void DecryptSession(string filepath, byte[] ki) {
        byte[] data = File.ReadAllBytes(filepath);
        // Writes next to the source with an m appended, which is the name
        // HandleNewFinalizedSessions unzips next.
        File.WriteAllBytes(filepath + "m", FileManagement.Decrypt(data, ki));
    }
}
