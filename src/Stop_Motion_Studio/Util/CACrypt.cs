using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
namespace Stop_Motion_Studio.Util
{
    /// <summary>
    /// Used to encyrpt string and decrpt string with a given key and iv
    /// </summary>
    class CACrypt
    {
        private Windows.Storage.Streams.IBuffer m_iv;
        private CryptographicKey m_key;

        /// <summary>
        /// Initializes a new instance of the <see cref="CACrypt"/> class.
        /// </summary>
        /// <param name="keyStringBase64">The key string base64.</param>
        /// <param name="ivStringBase64">The iv string base64.</param>
        public CACrypt(string keyStringBase64, string ivStringBase64)
        {
            // Both strings must be valid Base64 or FromBase64String throws. The key must be 16, 24
            // or 32 bytes for AES, and the IV must be 16 bytes for CBC.
            Windows.Storage.Streams.IBuffer key = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(System.Convert.FromBase64String(keyStringBase64));
            m_iv = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(System.Convert.FromBase64String(ivStringBase64));
            // PKCS7 padding lets inputs of any length be encrypted. The same IV is reused for
            // every call on this instance.
            var algorithm = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            m_key = algorithm.CreateSymmetricKey(key);
        }
        /// <summary>
        /// Encrypt the specified input.
        /// </summary>
        /// <param name="input">message to encrpyt.</param>
        /// <returns></returns>
        public byte[] Encrypt(byte[] input)
        {
            Windows.Storage.Streams.IBuffer inputBuffer = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(input);
            var encryptedMessageBuffer = CryptographicEngine.Encrypt(m_key, inputBuffer, m_iv);
            return System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.ToArray(encryptedMessageBuffer);
        }
        /// <summary>
        /// Decrypt the specified input.
        /// </summary>
        /// <param name="input">Message encrypted to decrpyt.</param>
        /// <returns></returns>
        public byte[] Decrypt(byte[] input)
        {
            // The input must be ciphertext made with the same key and IV. Bad padding or a length
            // that is not a multiple of 16 makes Decrypt throw.
            var decryptedMessageBuffer = CryptographicEngine.Decrypt(m_key, System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(input), m_iv);
            return System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.ToArray(decryptedMessageBuffer);
        }
    }
}
