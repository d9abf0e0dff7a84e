namespace Dalronia.Configuration
{
    /// <summary>
    /// The certificate and signer details that PDF output signs with.
    /// </summary>
    internal class SecuritySettings
    {
        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        public string SignerName { get; set; }

        public string SignerLocation { get; set; }

        public string SigningReason { get; set; }
    }
}
