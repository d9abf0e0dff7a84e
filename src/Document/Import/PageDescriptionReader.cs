using System.Collections.Generic;
using Dalronia.Export;
using Dalronia.Imaging.Metafiles;
using Dalronia.Xml;

namespace Dalronia.Document.Import
{
	/// <summary>
	/// Reads a page description: a "page" element in the "urn:page" namespace whose first child
	/// holds the resources and whose "layers" are drawn on one page. The page takes the bounds of
	/// the read, else its "bounds" attribute ("left bottom width height").
	/// </summary>
	class PageDescriptionReader : XmlInputFormat
	{
		private readonly FormatDispatcher dispatcher;
		private readonly ResourceNames names;

		public PageDescriptionReader(FormatDispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
			names = new ResourceNames(dispatcher.XmlContext);
			RootElements = new[] { new RootElement("urn:page", dispatcher.XmlContext.GetName("page")) };
		}

		public string Name
		{
			get { return "Page"; }
		}

		public IEnumerable<RootElement> RootElements { get; private set; }

		public IEnumerable<KeyValuePair<Tag, Tag>> TagMap
		{
			get { return new KeyValuePair<Tag, Tag>[0]; }
		}

		public IEnumerable<string> MimeTypes
		{
			get { return null; }
		}

		public FormattedResult Read(XmlNode root, XmlReadOptions xmlOptions, ReadOptions options, Log log, BoundingBox bounds)
		{
			XmlElement page = (XmlElement)root;
			XmlAttribute size = page.Attributes[names.Bounds];
			if (bounds == null && size != null)
				BoundingBox.TryParse((DataSpan)size.ToString(), out bounds);
			DocumentImporter importer = new DocumentImporter(names);
			FormattedResult result = new FormattedResult(null);
			ImagePage imagePage = new ImagePage(result, bounds);
			int state = options.BeginPage(bounds, imagePage);
			importer.LoadResources((XmlElement)page.Children[0], options.Context, dispatcher.Storage);
			importer.ApplyLayers(page, options.Dest);
			result.Pages.Add(imagePage);
			options.EndPage(state);
			return result;
		}
	}
}
