using System;
using System.Security.Cryptography;
using System.Text;

namespace Galmeza.WebAPIClient.Encryption {
    /// <summary>
    /// Encrypts and decrypts data with Triple DES in CBC mode.
    /// </summary>
    public class EncryptionBase {
        private KeyPair p_keyPair;

        /// <summary>
        /// Gets the key pair.
        /// </summary>
        public KeyPair KeyPair {
            get {
                return this.p_keyPair;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptionBase"/> class.
        /// </summary>
        public EncryptionBase(KeyPair keyPair) {
            this.p_keyPair = keyPair;
        }

        /// <summary>
        /// Encrypts a string to base64. Returns the input when it is empty, or null when encryption
        /// fails.
        /// </summary>
        public string Encrypt(string stringToEncrypt) {
            try {
                if (string.IsNullOrEmpty(stringToEncrypt))
                    return stringToEncrypt;

                return Convert.ToBase64String(this.p_encrypt(Encoding.UTF8.GetBytes(stringToEncrypt)));
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Encrypts bytes. Returns null when the input is null or encryption fails.
        /// </summary>
        public byte[] Encrypt(byte[] dataToEncrypt) {
            try {
                if (dataToEncrypt == null)
                    return null;

                return this.p_encrypt(this.CopyByteArray(dataToEncrypt));
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Encrypts bytes.
        /// </summary>
        public byte[] p_encrypt(byte[] data) {
            using TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = this.p_keyPair.Key;
            provider.IV = this.p_keyPair.IV;
            provider.Mode = CipherMode.CBC;
            using ICryptoTransform encryptor = provider.CreateEncryptor();
            return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Decrypts a base64 string. Returns null when it is empty or decryption fails.
        /// </summary>
        public string Decrypt(string encryptedString) {
            try {
                if (string.IsNullOrEmpty(encryptedString))
                    return null;

                byte[] decrypted = this.p_decrypt(Convert.FromBase64String(encryptedString));
                return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Decrypts bytes. Returns null when the input is null or decryption fails.
        /// </summary>
        public byte[] Decrypt(byte[] dataToDecrypt) {
            try {
                if (dataToDecrypt == null)
                    return null;

                return this.p_decrypt(this.CopyByteArray(dataToDecrypt));
            } catch {
                return null;
            }
        }

        private byte[] p_decrypt(byte[] data) {
            using TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = this.p_keyPair.Key;
            provider.IV = this.p_keyPair.IV;
            provider.Mode = CipherMode.CBC;
            using ICryptoTransform decryptor = provider.CreateDecryptor();
            return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        private byte[] CopyByteArray(byte[] data) {
            byte[] copy = new byte[data.Length];
            Array.Copy(data, copy, data.Length);
            return copy;
        }
    }
}
