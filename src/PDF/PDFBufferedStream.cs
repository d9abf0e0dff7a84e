using System.IO;

namespace Dalronia.PDF
{
	/// <summary>
	/// The output of a PDF save. Bytes are passed on to the target stream in blocks of the
	/// buffer size; with a signer the whole file is held until Close, where the signer patches
	/// its signature in before the bytes go out. Close leaves the target stream open.
	/// </summary>
	internal class PDFBufferedStream
	{
		private readonly Stream output;
		private readonly long bufferSize;
		private readonly PdfSigner signer;
		private readonly MemoryStream buffer = new MemoryStream();
		private long written;

		internal PDFBufferedStream(Stream output, long bufferSize, PdfSigner signer)
		{
			this.output = output;
			this.bufferSize = bufferSize;
			this.signer = signer;
		}

		/// <summary>
		/// The number of bytes written so far.
		/// </summary>
		internal long Position
		{
			get { return this.written + this.buffer.Length; }
		}

		internal void Write(byte[] data, int offset, int count)
		{
			this.buffer.Write(data, offset, count);
			if (this.signer == null && this.buffer.Length >= this.bufferSize)
				this.Flush();
		}

		internal void Close()
		{
			if (this.signer != null)
				this.signer.Sign(this.buffer.GetBuffer(), (int)this.buffer.Length);
			this.Flush();
			this.output.Flush();
		}

		private void Flush()
		{
			this.output.Write(this.buffer.GetBuffer(), 0, (int)this.buffer.Length);
			this.written += this.buffer.Length;
			this.buffer.SetLength(0);
		}
	}
}
