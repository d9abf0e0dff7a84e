using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalronia.PDF
{
	/// <summary>
	/// Signs a PDF while it is written: WriteSignatureField has the signature field and the
	/// signature dictionary, with /ByteRange and /Contents placeholders, written among the last
	/// objects, and Sign, given the finished file, fills in the byte ranges and a detached CMS
	/// signature of them.
	/// </summary>
	internal class PdfSigner
	{
		internal enum SignatureType
		{
			Approval,
			DocMDP
		}

		/// <summary>
		/// The changes a certifying signature allows (the DocMDP /P value): none, filling in
		/// forms and signing, or those and annotating.
		/// </summary>
		internal enum CertificationLevel
		{
			NotCertified,
			NoChanges,
			FormFilling,
			FormFillingAndAnnotations
		}

		/// <summary>
		/// The signing certificate (PKCS#12 with its private key) and the signer's details.
		/// </summary>
		internal class CertificateSigner
		{
			internal X509Certificate2 Certificate;
			public string SignerName { get; set; }
			public string SignerLocation { get; set; }
			public string SigningReason { get; set; }
			public CertificationLevel CertificationLevel { get; set; }

			public SignatureType Type
			{
				get { return this.CertificationLevel == CertificationLevel.NotCertified ? SignatureType.Approval : SignatureType.DocMDP; }
			}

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
		private bool registered;

		public CertificateSigner Signer { get; set; }

		public bool IsEnabled
		{
			get { return this.Signer != null; }
		}

		/// <summary>
		/// The page whose /Annots holds the signature widget (its /P).
		/// </summary>
		public object SignedPage { private get; set; }

		/// <summary>
		/// Returns the signature field's key for a page's /Annots and the form's /Fields; the
		/// field and the signature dictionary are written when the cross-reference table is.
		/// </summary>
		public object WriteSignatureField(PdfObjectWriter writer)
		{
			if (!this.registered)
			{
				this.registered = true;
				writer.GetEntry(this.field).Writing += this.WriteObjects;
			}
			return this.field;
		}

		/// <summary>
		/// Called before the catalog's dictionary opens: makes sure the field is written even
		/// when no page took the widget. The catalog's entries come from WriteAcroForm and
		/// WritePermissions.
		/// </summary>
		public void Prepare(PdfObjectWriter writer, System.Collections.Generic.Dictionary<string, object> catalog)
		{
			this.WriteSignatureField(writer);
		}

		/// <summary>
		/// The catalog's /AcroForm: the signature field, with SignaturesExist and AppendOnly.
		/// </summary>
		public void WriteAcroForm(PdfObjectWriter writer)
		{
			writer.Dictionary.BeginDictionary("/AcroForm");
			writer.Dictionary.BeginArray("/Fields");
			writer.Array.AddReference(this.field);
			writer.Array.Close();
			writer.Dictionary.AddNumber("/SigFlags", 3);
			writer.Dictionary.Close();
		}

		/// <summary>
		/// The catalog's /Perms of a certifying signature.
		/// </summary>
		public void WritePermissions(PdfObjectWriter writer)
		{
			writer.Dictionary.BeginDictionary("/Perms");
			writer.Dictionary.AddReference("/DocMDP", this.signature);
			writer.Dictionary.Close();
		}

		private void WriteObjects(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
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
			if (this.SignedPage != null)
				writer.Dictionary.AddReference("/P", this.SignedPage);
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
			if (this.Signer.Type == SignatureType.DocMDP)
			{
				writer.Dictionary.BeginArray("/Reference");
				writer.Array.BeginDictionary();
				writer.Dictionary.AddName("/Type", "/SigRef");
				writer.Dictionary.AddName("/TransformMethod", "/DocMDP");
				writer.Dictionary.BeginDictionary("/TransformParams");
				writer.Dictionary.AddName("/Type", "/TransformParams");
				writer.Dictionary.AddNumber("/P", (int)this.Signer.CertificationLevel);
				writer.Dictionary.AddName("/V", "/1.2");
				writer.Dictionary.Close();
				writer.Dictionary.Close();
				writer.Array.Close();
			}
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
