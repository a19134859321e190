/*
 * Serializes any value to JSON, AES-encrypts it with a key and IV both taken from a SHA-512 hash
 * of a fixed string, and returns Base64; Decrypt reverses each step in the opposite order. Because
 * the key and IV are the same for every call, data encrypted by one running instance decrypts in
 * any other. Any error is rethrown as a general Exception with a prefixed message and the original
 * kept as InnerException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Titan_Core.Helpers
{
    public static class Encryption
    {
        public static string Encrypt<T>(T data)
        {
            try
            {
                // Serialize the data to JSON string
                var jsonData = JsonSerializer.Serialize(data);

                // Get the key and IV
                var (key, iv) = GetEncryptionKeyAndIV();

                // Encrypt using AES
                using var aes = Aes.Create();
                // Aes.Create defaults to CBC mode with PKCS7 padding, which Decrypt relies on by
                // using the same defaults.
                aes.Key = key;
                aes.IV = iv;

                using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using var memoryStream = new MemoryStream();
                using var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                using var streamWriter = new StreamWriter(cryptoStream);

                streamWriter.Write(jsonData);
                // Flush pushes the writer's buffered text into the crypto stream, and
                // FlushFinalBlock then writes the padded last block; without both, ToArray would
                // miss trailing ciphertext.
                streamWriter.Flush();
                cryptoStream.FlushFinalBlock();

                // Encode encrypted bytes to Base64
                return Convert.ToBase64String(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                // Wrap and rethrow the exception
                throw new Exception($"Encryption failed: {ex.Message}", ex);
            }
        }

        public static T Decrypt<T>(string encryptedData)
        {
            try
            {
                // Decode Base64 string to encrypted bytes
                byte[] encryptedBytes = Convert.FromBase64String(encryptedData);

                // Get the same key and IV used in encryption
                var (key, iv) = GetEncryptionKeyAndIV();

                // Decrypt using AES
                using var aes = Aes.Create();
                aes.Key = key;
                aes.IV = iv;

                using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using var memoryStream = new MemoryStream(encryptedBytes);
                using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                using var streamReader = new StreamReader(cryptoStream);

                // A wrong key or altered ciphertext usually fails padding removal here with a
                // CryptographicException, which is wrapped below.
                var jsonData = streamReader.ReadToEnd();

                // Deserialize the JSON string to the specified type
                return JsonSerializer.Deserialize<T>(jsonData);
            }
            catch (Exception ex)
            {
                // Wrap and rethrow the exception
                throw new Exception($"Decryption failed: {ex.Message}", ex);
            }
        }

        private static (byte[], byte[]) GetEncryptionKeyAndIV(string? key = null)
        {
            using var sha512 = SHA512.Create();
            // SHA-512 gives 64 bytes: bytes 0 to 31 form the 256-bit AES key and bytes 32 to 47
            // the IV.
            var keyBytes = sha512.ComputeHash(Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
            var aesKey = new byte[32];
            Array.Copy(keyBytes, 0, aesKey, 0, 32);
            var aesIV = new byte[16];
            Array.Copy(keyBytes, 32, aesIV, 0, 16);
            return (aesKey, aesIV);
        }
    }
}
