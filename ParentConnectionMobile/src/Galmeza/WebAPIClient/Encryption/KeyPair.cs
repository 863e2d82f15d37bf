/*
 * Holds the Triple DES key and IV that EncryptionBase reads, either generated by the platform
 * provider or supplied as bytes or base64 text. The byte properties and the base64 properties
 * share the same two fields, so setting one changes the other. KeyPair(false) leaves both fields
 * null until SetKey or a setter fills them.
 */
using System;
using System.Security.Cryptography;

namespace Galmeza.WebAPIClient.Encryption {
    /// <summary>
    /// A Triple DES key and IV.
    /// </summary>
    public class KeyPair {
        private byte[] p_key;
        private byte[] p_iv;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyPair"/> class with a generated key.
        /// </summary>
        public KeyPair() {
            this.AutoGenerateKey();
        }

        public KeyPair(bool autoGenerate) {
            if (autoGenerate)
                this.AutoGenerateKey();
        }

        /// <summary>
        /// The arrays are stored as given rather than copied, so later changes the caller makes to
        /// them show through.
        /// </summary>
        public KeyPair(byte[] key, byte[] iv) {
            this.SetKey(key, iv);
        }

        /// <summary>
        /// Text that is not valid base64 makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public KeyPair(string keyBase64, string ivBase64) {
            this.SetKey(keyBase64, ivBase64);
        }

        public void SetKey(byte[] key, byte[] iv) {
            this.p_key = key;
            this.p_iv = iv;
        }

        public void SetKey(string keyBase64, string ivBase64) {
            this.KeyBase64 = keyBase64;
            this.IVBase64 = ivBase64;
        }

        /// <summary>
        /// Generates a new key and IV.
        /// </summary>
        public void AutoGenerateKey() {
            // GenerateKey gives a random key of the provider's default 24-byte size, and the IV is
            // 8 bytes, the Triple DES block size.
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.GenerateIV();
            provider.GenerateKey();
            this.p_iv = provider.IV;
            this.p_key = provider.Key;
        }

        public byte[] Key {
            get {
                return this.p_key;
            }
            set {
                this.p_key = value;
            }
        }

        public string KeyBase64 {
            get {
                // Throws ArgumentNullException while the key is null, as it is after
                // KeyPair(false).
                return Convert.ToBase64String(this.p_key);
            }
            set {
                this.p_key = Convert.FromBase64String(value);
            }
        }

        public byte[] IV {
            get {
                return this.p_iv;
            }
            set {
                this.p_iv = value;
            }
        }

        public string IVBase64 {
            get {
                // Throws ArgumentNullException while the IV is null.
                return Convert.ToBase64String(this.p_iv);
            }
            set {
                this.p_iv = Convert.FromBase64String(value);
            }
        }
    }
}
