// Stand-in for Encryption of the maker's SMKCOM library: the local caches' file format, the text encrypted
// with the framework's AES under the library's key, the IV first.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SMKCOM
{
    public class Encryption
    {
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SMKCOM.Encryption"));

        /// <summary>
        /// Escribe el texto cifrado, creando la carpeta del archivo; true si se ha escrito
        /// </summary>
        public static bool WriteEncryptedFile(string path, string text)
        {
            try
            {
                string folder = Path.GetDirectoryName(path);
                if (folder != "")
                {
                    Directory.CreateDirectory(folder);
                }

                using (Aes aes = Aes.Create())
                using (FileStream file = File.Create(path))
                {
                    aes.Key = key;
                    file.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text);
                        crypto.Write(data, 0, data.Length);
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static string ReadEncryptedFile(string path)
        {
            using (Aes aes = Aes.Create())
            using (FileStream file = File.OpenRead(path))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                file.Read(iv, 0, iv.Length);
                aes.Key = key;
                aes.IV = iv;
                using (CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
