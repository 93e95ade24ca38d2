/*
 * Turns workout text into compressed, AES-encrypted bytes and back again. Encrypt writes UTF-8
 * text through a GZip stream into a CryptoStream that writes into memory, so the data is
 * compressed before it is encrypted. Decrypt reverses the chain, reading through the decryptor and
 * then the decompressor. Each call builds a fresh algorithm from CreateAlgorithm, and both
 * directions depend on its settings matching for a round trip to work.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Rhino.NortaRex.Services
{
    public static class WorkoutEncryptService
    {
        private static string key = "ENCRYPTION_KEY__";

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            var aesCryptoProvider = new RijndaelManaged();

            aesCryptoProvider.Mode = CipherMode.CBC;
            aesCryptoProvider.Padding = PaddingMode.PKCS7;
            aesCryptoProvider.KeySize = 128;
            aesCryptoProvider.BlockSize = 128;

            // The UTF-8 bytes of the key string are copied into a 16-byte array: longer strings
            // are cut at 16 bytes and shorter ones leave the rest zero.
            var keyBytes = Encoding.UTF8.GetBytes(key);
            var aesKey = new byte[16];
            var length = keyBytes.Length;
            if (length > aesKey.Length)
            {
                length = aesKey.Length;
            }
            Array.Copy(keyBytes, aesKey, length);

            aesCryptoProvider.Key = aesKey;
            // No IV is stored with the output, so Decrypt can only work because it derives the
            // same IV from the key.
            aesCryptoProvider.IV = aesKey;

            return aesCryptoProvider;
        }

        private static Tuple<byte[], byte[]> GetKeyIV(string keyString)
        {
            var key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(keyString));
            var keyBytes = new byte[8];
            var ivBytes = new byte[8];
            Buffer.BlockCopy(key, 0, keyBytes, 0, 8);
            Buffer.BlockCopy(key, 8, ivBytes, 0, 8);

            return new Tuple<byte[], byte[]>(keyBytes, ivBytes);
        }



        public static byte[] Encrypt(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var mstream = new MemoryStream())
            {
                using (var cryptStream = new CryptoStream(mstream, CreateAlgorithm().CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // The GZip stream is closed first so its trailer gets written into the
                    // CryptoStream, and the CryptoStream is closed next so the final padded block
                    // reaches memory; ToArray runs only after both have closed.
                    using (Stream cstream = new GZipStream(cryptStream, CompressionMode.Compress))
                    {
                        cstream.Write(bytes, 0, bytes.Length);
                    }
                }
                return mstream.ToArray();
            }
        }

        public static string Decrypt(byte[] crypted)
        {
            // An empty array gives "" without decrypting, while any other input that did not come
            // from Encrypt throws from the decryptor or the decompressor.
            if (crypted.Length == 0)
            {
                return "";
            }
            
            using (var inStream = new MemoryStream(crypted))
            {
                using (var st =
                    new CryptoStream(inStream, CreateAlgorithm().CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (var outStream = new GZipStream(st, CompressionMode.Decompress))
                    {
                        using (var memStreamDecryptedText = new MemoryStream())
                        {
							// Reads in 8192-byte chunks until Read returns 0, because the
							// decompressed length is not known in advance.
							var bytes = new byte[8192];
							int n;
	                        while ((n = outStream.Read(bytes, 0, bytes.Length)) > 0)
	                        {
								memStreamDecryptedText.Write(bytes, 0, n);
							}
                            return Encoding.UTF8.GetString(memStreamDecryptedText.ToArray());
                        }
                    }
                }
            }
        }
    }
}
