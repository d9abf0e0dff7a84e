#region Using directives

using System;
using System.Text;

using Dalronia.Export.Svg;
using Dalronia.Drawing;
using System.Drawing;
using Dalronia.Export.Output.Graphics;
using Dalronia.Configuration;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

#endregion

namespace Dalronia.Drawing.Fonts {
	/// <summary>
	/// Writes every page into one multi-page TIFF, adding page frames in order to the image that
	/// holds the first page.
	/// </summary>
	class TiffWriter : GdiRenderer, Dalronia.Export.Svg.DocumentOptions {
		#region Variables

		private ImageCodecInfo[] encoders;
		private ImageCodecInfo tiffCodec;
		private EncoderParameter saveFlagParameter;
		private EncoderParameter compressionParameter;
		private Bitmap multiPageImage;
		EncoderValue compression;
		#endregion

		public TiffWriter(RenderContext document)
			: base(document) {
			TiffOptions cfg=document.Config[ConfigurationKey.TiffOptions]
				as TiffOptions;
			if(cfg!=null) {
				compression=cfg.Compression;
			} else
				compression=EncoderValue.CompressionNone;
		}

		public void BeginDocument(Stream output, Log log, double weight) {
			stream=output;
			encoders=ImageCodecInfo.GetImageEncoders();
			tiffCodec=null;
			foreach(ImageCodecInfo codec in encoders)
				if(codec.MimeType=="image/tiff") {
					tiffCodec=codec;
					break;
				}
			saveFlagParameter=new EncoderParameter(saveFlagEncoder,
				(long)EncoderValue.MultiFrame);
			compressionParameter=new EncoderParameter(compressionEncoder,
				(long)compression);
			// Slot 1 holds the save flag. It is swapped from MultiFrame to FrameDimensionPage and
			// then Flush as pages are written; slot 0 keeps the compression setting.
			encoderParameters.Param[0]=compressionParameter;
			encoderParameters.Param[1]=saveFlagParameter;
		}

		EncoderParameters encoderParameters=new EncoderParameters(2);
		System.Drawing.Imaging.Encoder saveFlagEncoder=System.Drawing.Imaging.Encoder.SaveFlag;
		System.Drawing.Imaging.Encoder compressionEncoder=System.Drawing.Imaging.Encoder.Compression;
		public void WritePage(Page page) {
			if(multiPageImage==null) {
				// The first page starts the file. With CCITT4 it is converted to 1 bit per pixel
				// first, since that compression needs bitonal input.
				multiPageImage=RenderBitmap(page, ImageFormat.Tiff);
				if(compression==EncoderValue.CompressionCCITT4)
					using(Bitmap rendered=multiPageImage)
						multiPageImage=ToBitonal(rendered);
				multiPageImage.Save(stream, tiffCodec, encoderParameters);
			} else {
				saveFlagParameter.Dispose();
				saveFlagParameter=new EncoderParameter(saveFlagEncoder, (long)EncoderValue.FrameDimensionPage);
				encoderParameters.Param[1]=saveFlagParameter;
				// Each later page is rendered, appended as a new frame, and disposed (and so is its
				// bitonal copy); only the first bitmap stays alive until the flush.
				using(Bitmap pageImage=RenderBitmap(page, ImageFormat.Tiff)) {
					if(compression==EncoderValue.CompressionCCITT4)
						using(Bitmap bitonal=ToBitonal(pageImage))
							multiPageImage.SaveAdd(bitonal, encoderParameters);
					else
						multiPageImage.SaveAdd(pageImage, encoderParameters);
				}
			}
		}

		public void EndDocument() {
			saveFlagParameter.Dispose();
			saveFlagParameter=new EncoderParameter(saveFlagEncoder, (long)EncoderValue.Flush);
			encoderParameters.Param[1]=saveFlagParameter;
			// Flush completes the file. Before it, the save flag and compression parameters must
			// still be valid; the encoder objects and first image are released only after it.
			multiPageImage.SaveAdd(encoderParameters);

			compressionParameter.Dispose();
			saveFlagParameter.Dispose();
			encoderParameters.Dispose();
			multiPageImage.Dispose();
		}

		#region Save
		public void Save(Stream output, Log log, double weight) {
			stream=output;
			int ls=log.StartStage("Saving", weight);
			try {
				BeginDocument(output, log, weight);
				// Each page reports an equal share of progress. For example, 4 pages report 0.25
				// each.
				double share=1/(double)document.Pages.Count;
				foreach(Page page in document.Pages) {
					WritePage(page);
					log.Progress(share);
				}
				EndDocument();
			} catch(OutOfMemoryException) { throw; } catch(Exception ex) {
				log.ReportError(ex, ls);
				throw;
			}
			log.EndStage(ls);
		}
		#endregion

		#region ToBitonal
		/// <summary>
		/// Converts an image into a 1bppIndexed image using a fixed threshold.
		/// Images in other formats are first redrawn as 32bppArgb.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public Bitmap ToBitonal(Bitmap image) {
			Bitmap source32=null;
			if(image.PixelFormat!=PixelFormat.Format32bppArgb) {
				source32=new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
				source32.SetResolution(image.HorizontalResolution, image.VerticalResolution);
				using(System.Drawing.Graphics gr=System.Drawing.Graphics.FromImage(source32)) {
					gr.DrawImageUnscaled(image, 0, 0);
				}
			} else
				source32=image;
			BitmapData sourceData=source32.LockBits(new Rectangle(0, 0, source32.Width, source32.Height),
				ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int byteCount=sourceData.Stride*sourceData.Height;
			byte[] source=new byte[byteCount];
			int row=0;
			int index=0;

			int value;		// summed value of the pixel's bytes
			int threshold=500; 	// monochrome threshold
			int height;		// image height
			int width;		// image width
			byte bt=0;	// byte value for 1-bit pixels
			byte pixel=128;	// current pixel
			Marshal.Copy(sourceData.Scan0, source, 0, byteCount);
			source32.UnlockBits(sourceData);

			Bitmap tiff=new Bitmap(source32.Width, source32.Height, PixelFormat.Format1bppIndexed);
			tiff.SetResolution(source32.HorizontalResolution, source32.VerticalResolution);
			BitmapData targetData=tiff.LockBits(new Rectangle(0, 0, tiff.Width, tiff.Height),
								ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
			byteCount=targetData.Stride*targetData.Height;
			byte[] bytes=new byte[byteCount];
			height=source32.Height;

			width=source32.Width;

			for(int y=0; y<height; y++) {
				row=y*sourceData.Stride;
				index=y*targetData.Stride;

				bt=0;
				pixel=128;
				for(int i=0; i<width; ++i) {
					// Sums blue, green and red, the first three bytes of each 32-bit pixel (the
					// fourth is alpha); the pixel sets its bit when the sum is above 500.
					value=source[row]+source[row+1]+source[row+2];
					if(value>threshold)
						bt+=(byte)pixel;

					// write 8 pixels as a byte, if we have a full byte
					if(pixel==1) {
						bytes[index]=bt;
						index++;
						bt=0;
						pixel=128;
					}
						// else shift bits
					else
						pixel>>=1;
					// advance to the next 32-bit pixel
					row+=4;
				}

				// A partial last byte on the row is written out with its unused low bits left at
				// zero.
				if(pixel!=128) {
					bytes[index]=bt;
				}
			}
			Marshal.Copy(bytes, 0, targetData.Scan0, byteCount);
			tiff.UnlockBits(targetData);
			return tiff;
		}
		#endregion

		/// <summary>
		/// Appending is not supported; all pages are written in a single Save call.
		/// </summary>
		public bool SupportsAppend { get { return false; } }
	}
}
