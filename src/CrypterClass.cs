using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace DradaRel
{
    /// <summary>
    /// Writes and reads XML documents encrypted with AES. The key is the SHA-256 hash of the key
    /// text; a random IV is stored before the cipher text.
    /// </summary>
    public class CrypterClass
    {
        private byte[] key;

        public CrypterClass(string key)
        {
            using (SHA256 sha = SHA256.Create())
                this.key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
        }

        public void EncryptXmlToFile(XmlDocument doc, Stream stream)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                stream.Write(aes.IV, 0, aes.IV.Length);
                // leaveOpen: the caller closes the stream.
                using (CryptoStream cryptoStream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
                    doc.Save(cryptoStream);
            }
        }

        /// <summary>
        /// Loads the decrypted document into doc. A stream that is not such a file leaves doc
        /// empty.
        /// </summary>
        public void DecryptFileToXml(Stream stream, XmlDocument doc)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    byte[] iv = new byte[aes.BlockSize / 8];
                    stream.ReadExactly(iv, 0, iv.Length);
                    aes.IV = iv;
                    using (CryptoStream cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read, true))
                        doc.Load(cryptoStream);
                }
            }
            catch
            {
                doc.RemoveAll();
            }
        }
    }
}
