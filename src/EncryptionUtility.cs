using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Encrypts and decrypts the data file with AES, the key and IV derived from a passphrase.
    /// </summary>
    public static class EncryptionUtility
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("USHistoryFlashcards.Salt");

        #region Public Methods
        /// <summary>
        /// Encrypts input from its current position into output. The output stays open and is
        /// rewound to its start, so the caller can read its Length and copy it.
        /// </summary>
        public static void Encrypt(Stream input, string passPhrase, Stream output)
        {
            using (AesManaged aes = CreateAes(passPhrase))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = ReadToEnd(input);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                output.Write(cipher, 0, cipher.Length);
            }
            output.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Decrypts input from its current position and returns the plain data in a new stream at
        /// position 0. A wrong passphrase throws a CryptographicException.
        /// </summary>
        public static Stream Decrypt(Stream input, string passPhrase)
        {
            using (AesManaged aes = CreateAes(passPhrase))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = ReadToEnd(input);
                byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                return new MemoryStream(plain);
            }
        }
        #endregion

        #region Private Methods
        private static AesManaged CreateAes(string passPhrase)
        {
            Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(passPhrase, Salt);
            AesManaged aes = new AesManaged();
            aes.Key = keyBytes.GetBytes(aes.KeySize / 8);
            aes.IV = keyBytes.GetBytes(aes.BlockSize / 8);
            return aes;
        }

        private static byte[] ReadToEnd(Stream input)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                int read;
                while ((read = input.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                }
                return buffer.ToArray();
            }
        }
        #endregion
    }
}
