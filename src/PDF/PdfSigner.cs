using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalronia.PDF
{
	/// <summary>
	/// Signs a PDF while it is written: WriteSignatureField writes the signature field and the
	/// signature dictionary with /ByteRange and /Contents placeholders, and Sign, given the
	/// finished file, fills in the byte ranges and a detached CMS signature of them.
	/// </summary>
	internal class PdfSigner
	{
		/// <summary>
		/// The signing certificate (PKCS#12 with its private key) and the signer's details.
		/// </summary>
		internal class CertificateSigner
		{
			internal X509Certificate2 Certificate;
			public string SignerName { get; set; }
			public string SignerLocation { get; set; }
			public string SigningReason { get; set; }

			/// <summary>
			/// Loads the certificate; false when the file cannot be read with the password or
			/// holds no private key.
			/// </summary>
			public bool Load(string path, string password)
			{
				try
				{
					this.Certificate = X509CertificateLoader.LoadPkcs12FromFile(path, password);
				}
				catch (CryptographicException)
				{
					return false;
				}
				return this.Certificate.HasPrivateKey;
			}
		}

		// Room for the DER signature in bytes; the hex text in /Contents is twice as long.
		private const int ContentsSize = 8192;
		private const string ByteRangePlaceholder = "[0 0000000000 0000000000 0000000000]";

		private readonly object field = new object();
		private readonly object signature = new object();
		private long byteRangeOffset;
		private long contentsOffset;

		public CertificateSigner Signer { get; set; }

		/// <summary>
		/// Writes the signature field (merged with an invisible widget) and the signature
		/// dictionary, and returns the field's key for the page's /Annots and the form's /Fields.
		/// Must be called between objects.
		/// </summary>
		public object WriteSignatureField(PdfObjectWriter writer)
		{
			writer.BeginObject(this.field);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/Annot");
			writer.Dictionary.AddName("/Subtype", "/Widget");
			writer.Dictionary.AddName("/FT", "/Sig");
			writer.Dictionary.AddString("/T", "Signature1");
			// /F 132: print and locked.
			writer.Dictionary.AddNumber("/F", 132);
			writer.Dictionary.AddNumbers("/Rect", new double[] { 0, 0, 0, 0 });
			writer.Dictionary.AddReference("/V", this.signature);
			writer.Dictionary.Close();
			writer.EndObject();

			writer.BeginObject(this.signature);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/Sig");
			writer.Dictionary.AddName("/Filter", "/Adobe.PPKLite");
			writer.Dictionary.AddName("/SubFilter", "/adbe.pkcs7.detached");
			if (!string.IsNullOrEmpty(this.Signer.SignerName))
				writer.Dictionary.AddString("/Name", this.Signer.SignerName);
			if (!string.IsNullOrEmpty(this.Signer.SignerLocation))
				writer.Dictionary.AddString("/Location", this.Signer.SignerLocation);
			if (!string.IsNullOrEmpty(this.Signer.SigningReason))
				writer.Dictionary.AddString("/Reason", this.Signer.SigningReason);
			writer.Dictionary.AddDate("/M", DateTime.Now);
			writer.Write("/ByteRange");
			writer.Buffer.Append(' ');
			this.byteRangeOffset = writer.Position;
			writer.Buffer.Append(ByteRangePlaceholder);
			writer.Write("/Contents");
			writer.Buffer.Append(' ');
			this.contentsOffset = writer.Position;
			writer.Buffer.Append('<').Append('0', ContentsSize * 2).Append('>');
			writer.Dictionary.Close();
			writer.EndObject();
			return this.field;
		}

		/// <summary>
		/// Fills /ByteRange with the two ranges around /Contents and /Contents with the hex of
		/// a detached CMS signature (SHA-256, signing time) of those ranges.
		/// </summary>
		internal void Sign(byte[] document, int length)
		{
			long gap = this.contentsOffset + ContentsSize * 2 + 2;
			string ranges = string.Format(CultureInfo.InvariantCulture, "[0 {0} {1} {2}]", this.contentsOffset, gap, length - gap);
			Encoding.ASCII.GetBytes(ranges.PadRight(ByteRangePlaceholder.Length), 0, ByteRangePlaceholder.Length, document, (int)this.byteRangeOffset);

			byte[] signed = new byte[this.contentsOffset + length - gap];
			Array.Copy(document, 0, signed, 0, this.contentsOffset);
			Array.Copy(document, gap, signed, this.contentsOffset, length - gap);
			SignedCms cms = new SignedCms(new ContentInfo(signed), true);
			CmsSigner cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, this.Signer.Certificate);
			cmsSigner.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");
			cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
			cms.ComputeSignature(cmsSigner);
			byte[] encoded = cms.Encode();
			if (encoded.Length > ContentsSize)
				throw new InvalidOperationException("The signature does not fit in the space kept for it.");
			string hex = Convert.ToHexString(encoded);
			Encoding.ASCII.GetBytes(hex, 0, hex.Length, document, (int)this.contentsOffset + 1);
		}
	}
}
