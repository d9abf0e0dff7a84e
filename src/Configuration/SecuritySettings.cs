namespace Dalronia.Configuration
{
    /// <summary>
    /// The certificate and signer details that PDF output signs with, and the passwords and
    /// permissions it is encrypted with.
    /// </summary>
    internal class SecuritySettings
    {
        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        public string SignerName { get; set; }

        public string SignerLocation { get; set; }

        public string SigningReason { get; set; }

        /// <summary>
        /// Above NotCertified the signature certifies the document (DocMDP) at that level.
        /// </summary>
        public Dalronia.PDF.PdfSigner.CertificationLevel CertificationLevel { get; set; }

        public string OwnerPassword { get; set; }

        public string UserPassword { get; set; }

        /// <summary>
        /// The PDF permission bits (/P): 4 print, 8 modify, 16 copy, 32 annotate, 256 fill in,
        /// 512 extract, 1024 assemble, 2048 print in high quality. All are granted by default.
        /// </summary>
        public uint Permissions { get; set; } = 0xF3C;

        /// <summary>
        /// The document is encrypted when either password is set.
        /// </summary>
        public void GetEncryption(out string ownerPassword, out string userPassword, out uint permissions, out bool encrypt)
        {
            ownerPassword = this.OwnerPassword ?? string.Empty;
            userPassword = this.UserPassword ?? string.Empty;
            permissions = this.Permissions;
            encrypt = ownerPassword.Length != 0 || userPassword.Length != 0;
        }
    }
}
