using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalronia.Configuration;
using Dalronia.PDF.Cos;

namespace Dalronia.PDF.Documents
{
	/// <summary>
	/// A PDF document behind the merge/split API: opened from a file or stream (or empty), its
	/// pages copied into other documents, stamped, stripped of JavaScript and saved as a full
	/// rewrite that keeps only the objects still in use.
	/// </summary>
	internal class PDFDocument
	{
		// Page attributes a page may take from its ancestors in the page tree.
		private static readonly string[] Inheritable = { "Resources", "MediaBox", "CropBox", "Rotate" };

		private readonly CosDocument cos;
		private List<PDFDict> pages;

		public PDFDocument()
		{
			this.cos = new CosDocument();
			PDFDict root = new PDFDict(this.cos);
			root["Type"] = new PDFName("Pages");
			root["Kids"] = new PDFArray();
			root["Count"] = new PDFNumber(0);
			PDFDict catalog = new PDFDict(this.cos);
			catalog["Type"] = new PDFName("Catalog");
			catalog["Pages"] = this.cos.AddIndirect(root);
			this.cos.Trailer["Root"] = this.cos.AddIndirect(catalog);
		}

		public PDFDocument(Stream stream)
		{
			// A stream just written (PDFSource.Split) stands at its end.
			if (stream.CanSeek)
				stream.Position = 0;
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			this.cos = new CosDocument(data.ToArray());
		}

		public PDFDocument(string path)
		{
			this.cos = new CosDocument(File.ReadAllBytes(path));
		}

		private PDFDict Catalog
		{
			get { return (PDFDict)this.cos.Trailer.Get("Root"); }
		}

		/// <summary>
		/// The page dictionaries in page order, read from the page tree on first use.
		/// </summary>
		internal List<PDFDict> Pages
		{
			get
			{
				if (this.pages == null)
				{
					this.pages = new List<PDFDict>();
					this.CollectPages(this.Catalog.Get("Pages") as PDFDict);
				}
				return this.pages;
			}
		}

		public int Count
		{
			get { return this.Pages.Count; }
		}

		public bool IsEncrypted
		{
			get { return this.cos.Trailer["Encrypt"] != null; }
		}

		/// <summary>
		/// No password is taken, so the streams of an encrypted document cannot be read, and its
		/// pages are not copied.
		/// </summary>
		private void RefuseEncrypted()
		{
			if (this.IsEncrypted)
				throw new InvalidOperationException("The document is encrypted; encrypted documents cannot be merged, split or used as a background.");
		}

		private void CollectPages(PDFDict node)
		{
			if (node == null)
				return;
			PDFArray kids = node.Get("Kids") as PDFArray;
			if (kids == null)
			{
				this.pages.Add(node);
				return;
			}
			for (int i = 0; i < kids.Count; i++)
				this.CollectPages(kids.Get(i) as PDFDict);
		}

		/// <summary>
		/// Copies every page of the source, with all it uses, onto the end of this document.
		/// </summary>
		public void Append(PDFDocument source, Log log, double weight)
		{
			source.RefuseEncrypted();
			int stage = log.StartStage("Merging", weight);
			try
			{
				this.ImportPages(source.Pages, log, 1.0 / Math.Max(1, source.Count));
			}
			catch (OutOfMemoryException) { throw; }
			catch (Exception ex)
			{
				log.ReportError(ex, stage);
				throw;
			}
			log.EndStage(stage);
		}

		/// <summary>
		/// One new document for each list, holding the listed pages (1-based) in list order.
		/// </summary>
		public PDFDocument[] Split(List<int>[] pageLists, Log log, double weight)
		{
			this.RefuseEncrypted();
			int stage = log.StartStage("Splitting", weight);
			PDFDocument[] documents = new PDFDocument[pageLists.Length];
			try
			{
				int total = 0;
				foreach (List<int> list in pageLists)
					total += list.Count;
				for (int i = 0; i < pageLists.Length; i++)
				{
					List<PDFDict> selected = new List<PDFDict>();
					foreach (int page in pageLists[i])
						selected.Add(this.Pages[page - 1]);
					documents[i] = new PDFDocument();
					documents[i].ImportPages(selected, log, 1.0 / Math.Max(1, total));
				}
			}
			catch (OutOfMemoryException) { throw; }
			catch (Exception ex)
			{
				log.ReportError(ex, stage);
				throw;
			}
			log.EndStage(stage);
			return documents;
		}

		/// <summary>
		/// Deep-copies the pages under this document's root page node. Inherited attributes are
		/// set on each copy; objects the pages share are copied once; references to pages that
		/// are not copied (in link destinations, for example) become null.
		/// </summary>
		private void ImportPages(IList<PDFDict> sourcePages, Log log, double step)
		{
			sourcePages = new List<PDFDict>(sourcePages);
			List<PDFDict> list = this.Pages;
			PDFReference rootReference = (PDFReference)this.Catalog["Pages"];
			PDFDict root = (PDFDict)rootReference.Resolve();
			PDFArray kids = (PDFArray)root.Get("Kids");
			Dictionary<PDFObject, PDFObject> map = new Dictionary<PDFObject, PDFObject>();
			PDFDict[] copies = new PDFDict[sourcePages.Count];
			for (int i = 0; i < copies.Length; i++)
			{
				copies[i] = new PDFDict(this.cos);
				PDFReference reference = this.cos.AddIndirect(copies[i]);
				map[sourcePages[i]] = reference;
				kids.Add(reference);
				list.Add(copies[i]);
			}
			for (int i = 0; i < copies.Length; i++)
			{
				PDFDict page = sourcePages[i];
				foreach (string key in page.Keys)
				{
					if (key != "Parent")
						copies[i][key] = this.Import(page[key], map);
				}
				foreach (string key in Inheritable)
				{
					PDFObject value = Inherited(page, key);
					if (copies[i][key] == null && value != null)
						copies[i][key] = this.Import(value, map);
				}
				copies[i]["Parent"] = rootReference;
				log.Progress(step);
			}
			root["Count"] = new PDFNumber(root.GetNumber("Count", 0) + copies.Length);
		}

		/// <summary>
		/// A copy of the value in this document; indirect objects are copied once per map.
		/// </summary>
		private PDFObject Import(PDFObject value, Dictionary<PDFObject, PDFObject> map)
		{
			PDFObject target = value.Resolve();
			PDFObject copy;
			if (value is PDFReference)
			{
				if (map.TryGetValue(target, out copy))
					return copy;
				PDFDict dict = target as PDFDict;
				if (target is PDFNull || (dict != null && dict.GetName("Type") == "Page"))
					return PDFNull.Instance;
			}
			PDFStream stream = target as PDFStream;
			if (stream != null)
				copy = new PDFStream(this.cos, stream.Data);
			else if (target is PDFDict)
				copy = new PDFDict(this.cos);
			else if (target is PDFArray)
				copy = new PDFArray();
			else
				copy = target;
			PDFObject result = copy;
			if (value is PDFReference)
			{
				result = this.cos.AddIndirect(copy);
				map.Add(target, result);
			}
			PDFDict source = target as PDFDict;
			if (source != null)
			{
				foreach (string key in source.Keys)
					((PDFDict)copy)[key] = this.Import(source[key], map);
			}
			PDFArray array = target as PDFArray;
			if (array != null)
			{
				foreach (PDFObject item in array.Items)
					((PDFArray)copy).Add(this.Import(item, map));
			}
			return result;
		}

		/// <summary>
		/// The page's own entry or the nearest ancestor's, as it stands; null when none has it.
		/// </summary>
		private static PDFObject Inherited(PDFDict page, string key)
		{
			for (PDFDict node = page; node != null; node = node.Get("Parent") as PDFDict)
			{
				if (node[key] != null)
					return node[key];
			}
			return null;
		}

		private static double[] MediaBox(PDFDict page)
		{
			PDFObject box = Inherited(page, "MediaBox");
			PDFArray array = box == null ? null : box.Resolve() as PDFArray;
			return array != null && array.Count == 4 ? array.ToNumbers() : new double[] { 0, 0, 612, 792 };
		}

		/// <summary>
		/// Adds the value to the page's resources under a free name made from the prefix and
		/// returns the name. The page gets its own copy of the resource dictionaries, so pages
		/// sharing resources are not changed.
		/// </summary>
		private string AddResource(PDFDict page, string category, string prefix, PDFObject value)
		{
			PDFObject inherited = Inherited(page, "Resources");
			PDFDict resources = inherited == null ? null : inherited.Resolve() as PDFDict;
			resources = resources == null ? new PDFDict(this.cos) : resources.Clone();
			PDFDict names = resources.Get(category) as PDFDict;
			names = names == null ? new PDFDict(this.cos) : names.Clone();
			string name = prefix;
			for (int i = 1; names[name] != null; i++)
				name = prefix + i;
			names[name] = value;
			resources[category] = names;
			page["Resources"] = resources;
			return name;
		}

		/// <summary>
		/// Puts new content streams before and after the page's content (either may be null).
		/// </summary>
		private void WrapContent(PDFDict page, string before, string after)
		{
			PDFArray contents = new PDFArray();
			if (before != null)
				contents.Add(this.cos.AddIndirect(new PDFStream(this.cos, Encoding.Latin1.GetBytes(before))));
			PDFObject old = page.Get("Contents");
			if (old is PDFArray)
				contents.Items.AddRange(((PDFArray)old).Items);
			else if (old is PDFStream)
				contents.Add(page["Contents"]);
			if (after != null)
				contents.Add(this.cos.AddIndirect(new PDFStream(this.cos, Encoding.Latin1.GetBytes(after))));
			page["Contents"] = contents;
		}

		/// <summary>
		/// Writes "Evaluation copy" in red Helvetica at the lower left of every page, over the
		/// page's own content, which is wrapped in q/Q so its state cannot move the mark.
		/// </summary>
		public void AddEvaluationMark()
		{
			PDFReference font = null;
			foreach (PDFDict page in this.Pages)
			{
				if (font == null)
				{
					PDFDict helvetica = new PDFDict(this.cos);
					helvetica["Type"] = new PDFName("Font");
					helvetica["Subtype"] = new PDFName("Type1");
					helvetica["BaseFont"] = new PDFName("Helvetica");
					helvetica["Encoding"] = new PDFName("WinAnsiEncoding");
					font = this.cos.AddIndirect(helvetica);
				}
				string name = this.AddResource(page, "Font", "EvalFont", font);
				double[] box = MediaBox(page);
				this.WrapContent(page, "q\n", Formatter.Format("\nQ q BT 1 0 0 rg /{0} 14 Tf {1} {2} Td (Evaluation copy) Tj ET Q\n", name, box[0] + 20, box[1] + 20));
			}
		}

		/// <summary>
		/// Draws the background's first page, as a form XObject scaled to each page's media box,
		/// under the content of every page.
		/// </summary>
		public void AddBackground(PDFDocument background)
		{
			background.RefuseEncrypted();
			PDFDict source = background.Pages[0];
			Dictionary<PDFObject, PDFObject> map = new Dictionary<PDFObject, PDFObject>();
			PDFObject contents = source.Get("Contents");
			PDFStream form;
			if (contents is PDFStream)
			{
				// One stream is taken as it stands, still encoded.
				PDFStream stream = (PDFStream)contents;
				form = new PDFStream(this.cos, stream.Data);
				foreach (string key in new string[] { "Filter", "DecodeParms" })
				{
					if (stream[key] != null)
						form[key] = this.Import(stream[key], map);
				}
			}
			else
			{
				MemoryStream data = new MemoryStream();
				PDFArray parts = contents as PDFArray;
				for (int i = 0; parts != null && i < parts.Count; i++)
				{
					PDFStream part = parts.Get(i) as PDFStream;
					if (part != null)
						data.Write(part.GetDecodedData());
					data.WriteByte((byte)'\n');
				}
				form = new PDFStream(this.cos, data.ToArray());
			}
			double[] bbox = MediaBox(source);
			PDFArray boxArray = new PDFArray();
			foreach (double value in bbox)
				boxArray.Add(new PDFNumber(value));
			form["Type"] = new PDFName("XObject");
			form["Subtype"] = new PDFName("Form");
			form["BBox"] = boxArray;
			PDFObject resources = Inherited(source, "Resources");
			if (resources != null)
				form["Resources"] = this.Import(resources, map);
			PDFReference reference = this.cos.AddIndirect(form);
			foreach (PDFDict page in this.Pages)
			{
				string name = this.AddResource(page, "XObject", "Background", reference);
				double[] box = MediaBox(page);
				double sx = (box[2] - box[0]) / (bbox[2] - bbox[0]);
				double sy = (box[3] - box[1]) / (bbox[3] - bbox[1]);
				this.WrapContent(page, Formatter.Format("q {0} 0 0 {1} {2} {3} cm /{4} Do Q\n", sx, sy, box[0] - bbox[0] * sx, box[1] - bbox[1] * sy, name), null);
			}
		}

		/// <summary>
		/// Removes the document's JavaScript: the /JavaScript name tree, a JavaScript
		/// /OpenAction, and JavaScript actions (/A and /AA) of the catalog, pages, annotations
		/// and form fields.
		/// </summary>
		public void DeleteJavaScript()
		{
			PDFDict catalog = this.Catalog;
			PDFDict names = catalog.Get("Names") as PDFDict;
			if (names != null)
				names["JavaScript"] = null;
			if (IsJavaScript(catalog.Get("OpenAction")))
				catalog["OpenAction"] = null;
			RemoveActions(catalog);
			foreach (PDFDict page in this.Pages)
			{
				RemoveActions(page);
				PDFArray annots = page.Get("Annots") as PDFArray;
				for (int i = 0; annots != null && i < annots.Count; i++)
					RemoveActions(annots.Get(i) as PDFDict);
			}
			PDFDict form = catalog.Get("AcroForm") as PDFDict;
			if (form != null)
				RemoveFieldActions(form.Get("Fields") as PDFArray);
		}

		private static bool IsJavaScript(PDFObject action)
		{
			PDFDict dict = action as PDFDict;
			return dict != null && dict.GetName("S") == "JavaScript";
		}

		private static void RemoveActions(PDFDict dict)
		{
			if (dict == null)
				return;
			if (IsJavaScript(dict.Get("A")))
				dict["A"] = null;
			PDFDict actions = dict.Get("AA") as PDFDict;
			if (actions == null)
				return;
			foreach (string key in new List<string>(actions.Keys))
			{
				if (IsJavaScript(actions.Get(key)))
					actions[key] = null;
			}
		}

		private static void RemoveFieldActions(PDFArray fields)
		{
			for (int i = 0; fields != null && i < fields.Count; i++)
			{
				PDFDict field = fields.Get(i) as PDFDict;
				RemoveActions(field);
				if (field != null)
					RemoveFieldActions(field.Get("Kids") as PDFArray);
			}
		}

		public void Close()
		{
			this.cos.Close();
		}

		/// <summary>
		/// Saves with the settings' defaults when they are null. With a PKCS#12 certificate in the
		/// security settings the save is signed; as in PdfDocumentWriter, an empty path or
		/// password, or a certificate that does not load, gives an unsigned save (the last with
		/// an error in the log).
		/// </summary>
		public void Save(Stream stream, Log log, PdfOutputSettings settings)
		{
			PdfSigner signer = null;
			SecuritySettings security = settings == null ? null : settings.Security;
			if (security != null && !string.IsNullOrEmpty(security.CertificatePath) && !string.IsNullOrEmpty(security.CertificatePassword))
			{
				PdfSigner.CertificateSigner certificate = new PdfSigner.CertificateSigner();
				if (certificate.Load(security.CertificatePath, security.CertificatePassword))
				{
					certificate.SignerName = security.SignerName;
					certificate.SignerLocation = security.SignerLocation;
					certificate.SigningReason = security.SigningReason;
					signer = new PdfSigner { Signer = certificate };
				}
				else
					log.Write(Log.PriorityEnum.Error, "The certificate could not be loaded; the document is saved unsigned.", security.CertificatePath);
			}
			this.Save(stream, log, signer);
		}

		/// <summary>
		/// Writes the catalog, /Info and every object reachable from them (a full rewrite with a
		/// classic cross-reference table). With a signer, the signature field goes on the first
		/// page and into /AcroForm for this save only.
		/// </summary>
		private void Save(Stream stream, Log log, PdfSigner signer)
		{
			int stage = log.StartStage("Saving", 0);
			PDFDict catalog = this.Catalog;
			PDFDict first = signer != null && this.Count > 0 ? this.Pages[0] : null;
			PDFObject annots = first == null ? null : first["Annots"];
			PDFObject acroForm = catalog["AcroForm"];
			try
			{
				PDFBufferedStream output = new PDFBufferedStream(stream, 65536L, signer);
				PdfObjectWriter writer = new PdfObjectWriter(output);
				writer.WriteHeader();
				if (first != null)
				{
					PDFObject field = this.cos.AddIndirect(new PDFDict(this.cos) { Target = signer.WriteSignatureField(writer) });
					first["Annots"] = With(first.Get("Annots") as PDFArray, field);
					PDFDict form = catalog.Get("AcroForm") as PDFDict;
					form = form == null ? new PDFDict(this.cos) : form.Clone();
					form["Fields"] = With(form.Get("Fields") as PDFArray, field);
					// SignaturesExist and AppendOnly.
					form["SigFlags"] = new PDFNumber(3);
					catalog["AcroForm"] = form;
				}
				writer.GetEntry(catalog);
				PDFDict info = this.cos.Trailer.Get("Info") as PDFDict;
				if (info != null)
					writer.GetEntry(info);
				for (int i = 0; i < writer.Objects.Count; i++)
				{
					PDFObject value = writer.Objects[i].Key as PDFObject;
					if (writer.Objects[i].Offset >= 0 || value == null)
						continue;
					writer.BeginObject(value);
					value.Save(writer);
					writer.EndObject();
				}
				writer.WriteTrailer(delegate (PdfObjectWriter trailer)
				{
					trailer.Dictionary.AddNumber("/Size", trailer.Objects.Count + 1);
					trailer.Dictionary.AddReference("/Root", catalog);
					if (info != null)
						trailer.Dictionary.AddReference("/Info", info);
				});
				writer.WriteCrossReference();
				output.Close();
			}
			catch (OutOfMemoryException) { throw; }
			catch (Exception ex)
			{
				log.ReportError(ex, stage);
				throw;
			}
			finally
			{
				if (first != null)
				{
					first["Annots"] = annots;
					catalog["AcroForm"] = acroForm;
				}
			}
			log.EndStage(stage);
		}

		private static PDFArray With(PDFArray array, PDFObject item)
		{
			PDFArray copy = new PDFArray();
			if (array != null)
				copy.Items.AddRange(array.Items);
			copy.Add(item);
			return copy;
		}
	}
}
