// Stands in for the "File Management" plug-in (Asset Store), of which the scripts call ListFiles and
// Decrypt.
//
// The cipher of Decrypt is this stand-in's own choice (tests encrypt the same way):
//   AES-256-CBC with PKCS7 padding;
//   key = SHA-256 of the given key bytes (32 bytes);
//   data = IV (16 bytes) followed by the ciphertext.
using System;
using System.IO;
using System.Security.Cryptography;

public class FileManagement
{
    // The names of the files in folder (the scripts ask for names only, without subfolders).
    public static string[] ListFiles(string folder, bool onlyNames, bool includeSubfolders)
    {
        string[] files = Directory.GetFiles(folder);
        for (int i = 0; i < files.Length; i++)
        {
            files[i] = Path.GetFileName(files[i]);
        }
        Array.Sort(files, StringComparer.Ordinal);
        return files;
    }

    // Decrypts data made as documented at the top of this file. Throws CryptographicException if the
    // data is too short, or the key or padding is wrong.
    public static byte[] Decrypt(byte[] data, byte[] key)
    {
        if (data == null || data.Length < 16)
        {
            throw new CryptographicException("Encrypted data must start with a 16-byte IV.");
        }
        using (Aes aes = Aes.Create())
        {
            aes.Key = SHA256.HashData(key);
            byte[] iv = new byte[16];
            Array.Copy(data, iv, 16);
            return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv, PaddingMode.PKCS7);
        }
    }
}
