// Stands in for the suite's file encryption component CryptorCom (AES; key and IV derived from a passphrase).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lannetra.Components.Encryption
{
    public class CryptorCom
    {
        public string GenerateKey(string passphrase) => Convert.ToBase64String(Derive(passphrase, 32));

        public string GenerateIV(string passphrase) => Convert.ToBase64String(Derive(passphrase, 16));

        public void EncryptFileToFile(string pathIn, string pathOut, string key, string iv)
        {
            using (var aes = Aes.Create())
                Transform(pathIn, pathOut, aes.CreateEncryptor(Convert.FromBase64String(key), Convert.FromBase64String(iv)));
        }

        public void DecryptFileToFile(string pathIn, string pathOut, string key, string iv)
        {
            using (var aes = Aes.Create())
                Transform(pathIn, pathOut, aes.CreateDecryptor(Convert.FromBase64String(key), Convert.FromBase64String(iv)));
        }

        private static byte[] Derive(string passphrase, int length)
        {
            using (var sha = SHA256.Create())
            using (var kdf = new Rfc2898DeriveBytes(passphrase, sha.ComputeHash(Encoding.UTF8.GetBytes(passphrase)), 1000))
                return kdf.GetBytes(length);
        }

        private static void Transform(string pathIn, string pathOut, ICryptoTransform transform)
        {
            using (transform)
            using (var input = File.OpenRead(pathIn))
            using (var output = new FileStream(pathOut, FileMode.Create, FileAccess.Write))
            using (var crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
                input.CopyTo(crypto);
        }
    }
}
