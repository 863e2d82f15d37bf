using Galmeza.WebAPIClient.Encryption;

namespace Galmeza.WebAPIClient {
    /// <summary>
    /// A key pair read from a private key, whose first 32 characters hold the key and the rest the IV.
    /// </summary>
    public class PrivateKeyPair : KeyPair {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrivateKeyPair"/> class.
        /// </summary>
        /// <param name="privateKey">Private key.</param>
        public PrivateKeyPair(string privateKey) {
            // The implicit base constructor has already generated a random key, so a null or short
            // private key keeps that key. 32 Base64 characters decode to 24 bytes.
            if (!string.IsNullOrEmpty(privateKey) && privateKey.Length > 32) {
                string key = privateKey.Substring(0, 32);
                // Restores trailing '=' padding: an 11-character remainder gets one '=' and
                // decodes to 8 bytes. Remainders of 12 or more characters are left as they are.
                string iv = privateKey.Substring(32).PadRight(12, '=');
                this.KeyBase64 = key;
                this.IVBase64 = iv;
            }
        }
    }
}
