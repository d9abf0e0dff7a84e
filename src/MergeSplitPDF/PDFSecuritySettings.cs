namespace Dalronia.MergeSplitPDF
{
	/// <summary>
	/// The certificate (a PKCS#12 file and its password) and the signer details a signed save uses.
	/// </summary>
	public class PDFSecuritySettings
	{
		public string CertificatePath { get; set; }

		public string CertificatePassword { get; set; }

		public string SignerName { get; set; }

		public string SignerLocation { get; set; }

		public string SigningReason { get; set; }
	}
}
