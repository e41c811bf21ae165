/*
 * Encrypts and decrypts data with AES-256 in CBC mode and PKCS7 padding, then signs the result
 * with HMAC-SHA256 over the IV and ciphertext. Encryption writes a random IV, the ciphertext and a
 * 32-byte MAC into one array. Decryption checks the minimum length, recomputes the MAC with
 * authKey, compares every byte, and decrypts only when the MAC matches. The key and authKey are
 * separate arrays, each produced by CreateNewAesKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lannetra.Service.Intranet.Connection.Encryption
{
    // https://technet.microsoft.com/en-us/library/ee692871.aspx
    // https://tools.ietf.org/html/draft-mcgrew-aead-aes-cbc-hmac-sha2-02
    /// <summary>
    /// Insprired by <see cref="System.Web.Security.MachineKey"/>.
    /// </summary>
    public static class SymmetricEncrypter
    {
        // verschlüsselter text:
        // Byte 1-16:     <randomBytes>         | AES IV
        // Byte 17-n-32:  <encryptedPayload>    | AES Encrypted Payload
        // Byte n-32-n:   <hashMAC>             | HMAC-SHA256 (IV+Payload)

        private static readonly Encoding StringEncoding = Encoding.UTF8;

        /// <summary>
        /// 16 bytes, which is both the IV length and the padding block size.
        /// </summary>
        private const int AesBlockByteSize = 128 / 8;

        private const int AesKeySize = 256;

        private const int SignatureByteSize = 256 / 8;

        /// <summary>
        /// 16 + 16 + 32 = 64: the IV, at least one padded block (PKCS7 adds a full block even to
        /// empty input), and the MAC.
        /// </summary>
        private const int MinimumEncryptedMessageByteSize = 2 * AesBlockByteSize + SignatureByteSize;

        /// <summary>
        /// Verschlüsselt einen String
        /// </summary>
        public static byte[] EncryptString(string toEncrypt, byte[] key, byte[] authKey)
        {
            return EncryptByteArray(StringEncoding.GetBytes(toEncrypt), key, authKey);
        }

        /// <summary>
        /// Verschlüsselt ein Byte-Array weiter
        /// </summary>
        public static byte[] EncryptByteArray(byte[] toEncrypt, byte[] key, byte[] authKey)
        {
            byte[] encryptedData;
            using (var alg = CreateAesCbc())
            {
                alg.GenerateIV();
                using (var encryptor = alg.CreateEncryptor(key, alg.IV))
                {
                    var enc = encryptor.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
                    // MergeArrays leaves 32 zero bytes at the end for the MAC. For example, 5
                    // input bytes pad to 16 ciphertext bytes, so the array is 16 + 16 + 32 = 64
                    // bytes.
                    encryptedData = MergeArrays(SignatureByteSize, alg.IV, enc);
                }
            }

            using (var macSha = new HMACSHA256(authKey))
            {
                var last = encryptedData.Length - SignatureByteSize;
                // The MAC covers bytes 0 to last-1, which are the IV and the ciphertext, and
                // overwrites the reserved tail.
                macSha.ComputeHash(encryptedData, 0, last).CopyTo(encryptedData, last);
            }

            return encryptedData;
        }

        public static string DecryptToString(byte[] encryptedData, byte[] key, byte[] authKey)
        {
            return StringEncoding.GetString(DecryptToByteArray(encryptedData, key, authKey));
        }

        public static byte[] DecryptToByteArray(byte[] encryptedData, byte[] key, byte[] authKey)
        {
            // Rejecting short input here keeps the slicing below from producing a negative message
            // length.
            if (encryptedData == null || encryptedData.Length < MinimumEncryptedMessageByteSize)
            {
                throw new ArgumentException("Invalid length of encrypted data");
            }

            // Step 1: retrieve IV and message
            //  - 16 bytes IV
            //  - (n - 32) bytes encrypted message
            //  - 32 bytes signature
            var iv = encryptedData.Take(AesBlockByteSize).ToArray();
            var signature = encryptedData.Skip(encryptedData.Length - SignatureByteSize).Take(SignatureByteSize).ToArray();
            var messageOffset = iv.Length;
            // For an 80-byte input, the message starts at 16 and is 80 - 16 - 32 = 32 bytes long.
            var messageLength = encryptedData.Length - messageOffset - signature.Length;

            // Step 2: Validate authenticity
            using (var macSha = new HMACSHA256(authKey))
            {
                var last = encryptedData.Length - SignatureByteSize;
                // Covers the same range that EncryptByteArray signed, so the data and the key must
                // both match.
                var computedSignature = macSha.ComputeHash(encryptedData, 0, last);

                //Zeitkonstanter Vergleich
                var differencesInSignature = 0;
                for (var i = 0; i < signature.Length; i++)
                {
                    // Each differing byte sets some bit for good, and the loop visits all 32 bytes
                    // whether or not an earlier one differed.
                    differencesInSignature |= signature[i] ^ computedSignature[i];
                }

                if (differencesInSignature != 0)
                {
                    throw new CryptographicException("Invalid signature");
                }
            }

            // Step 3: Decrypt
            using (var alg = CreateAesCbc())
            using (var decryptor = alg.CreateDecryptor(key, iv))
            {
                // Only data whose MAC matched reaches this step. The decryptor removes the PKCS7
                // padding.
                return decryptor.TransformFinalBlock(encryptedData, messageOffset, messageLength);
            }
        }

        public static byte[] CreateNewAesKey()
        {
            using (var alg = CreateAesCbc())
            {
                alg.GenerateKey();
                // 32 bytes long, because CreateAesCbc sets the key size to 256 bits.
                return alg.Key;
            }
        }

        private static Aes CreateAesCbc()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = AesKeySize;
            return aes;
        }

        private static byte[] MergeArrays(int additionalCapacity, params byte[][] arrays)
        {
            // The extra capacity is zero-filled after the concatenated arrays, which are copied in
            // the order given.
            var rv = new byte[arrays.Sum(a => a.Length) + additionalCapacity];
            var offset = 0;
            for (var i = 0; i < arrays.GetLength(0); i++)
            {
                arrays[i].CopyTo(rv, offset);
                offset += arrays[i].Length;
            }

            return rv;
        }
    }
}
