using System.IO;
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

public static class TorradorFileHandler {
    private static string version1PathSuffix = ".v1Sessions";
    
    public static bool UnzipTemporaryFile(string sourcefile) {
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
        return HandleNewFinalizedSessions();
    }

    private static bool HandleNewFinalizedSessions() {
        string folderpath = Application.persistentDataPath + "/" + version1PathSuffix;
        string[] finalFiles =FileManagement.ListFiles(folderpath,true,false);
        foreach(var file in finalFiles) {
            if(".mmmfinal".Equals(Path.GetExtension(file))) {
                var trueFilePath = folderpath + "/" + file;

                var sdBinary = new BinaryFormatter();
                var fileStream = File.Open(trueFilePath, FileMode.Open);
                var finalStat =(FinalSessionDescription)sdBinary.Deserialize(fileStream);
                fileStream.Close();

                var key = Encoding.UTF32.GetBytes(finalStat.Name + "KEY_SUFFIX_PLACEHOLDER");
                var filename = Path.GetFileNameWithoutExtension(file);
                DecryptSession(folderpath + "/" + filename + ".mmmmm", key);
                int[] status = new int[1];
                int unzipstatus = lzip.decompress_File(folderpath + "/" + filename + ".mmmmmm", folderpath, status, null, null);
                Debug.Log("Tried to unzip session to " + folderpath + "");
                Debug.Log("unzipstatus: " + unzipstatus);
                if(unzipstatus != 1) {
                    return false;
                }
                CleanUpFinalizeTempFiles(folderpath + "/" + filename);
            }
        }
        return true;
    }

    private static void CleanUpFinalizeTempFiles(string name) {
        File.Delete(name + ".torrador");
        File.Delete(name + ".mmmfinal");
        File.Delete(name + ".mmmmm");
        File.Delete(name + ".mmmmmm");
    }

    private static void DecryptSession(string filepath, byte[] ki) {
        byte[] data = File.ReadAllBytes(filepath);
        File.WriteAllBytes(filepath + "m", FileManagement.Decrypt(data, ki));
    }
}
