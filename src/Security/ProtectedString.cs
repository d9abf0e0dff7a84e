using System.Security.Cryptography;


namespace Dalronia.Security
{
    /// <summary>
    /// Holds text as DES ciphertext, with a random key and IV generated per instance.
    /// </summary>
    internal class ProtectedString
    {
        private readonly byte[] value;
        private readonly DES cipher = DES.Create();

        public ProtectedString(string text)
        {
            // Null or empty text leaves value null, so ToString returns an empty string.
            if (!string.IsNullOrEmpty(text))
            {
                // Each character becomes two bytes, its high and its low byte, so the buffer is
                // twice the text length.
                byte[] data = new byte[text.Length * 2];

                for (int i = 0; i < text.Length; i++)
                {
                    int code = text[i];
                    data[i * 2] = (byte)(code >> 8);
                    data[i * 2 + 1] = (byte)(code & 0xFF);
                }

                cipher.GenerateIV();
                cipher.GenerateKey();

                value = cipher.CreateEncryptor()
                    .TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Decrypts with the same cipher instance and puts each character back together from its
        /// pair of bytes.
        /// </summary>
        public override string ToString()
        {
            if (value != null && value.Length > 0)
            {
                var decrypted = cipher.CreateDecryptor().TransformFinalBlock(
                    value, 0, value.Length);

                var builder = new System.Text.StringBuilder();
                for (int i = 0; i < decrypted.Length / 2; i++)
                {
                    builder.Append((char)((decrypted[i * 2] * 256) + decrypted[i * 2 + 1]));
                }
                return builder.ToString();
            }

            return string.Empty;
        }
    }
}
