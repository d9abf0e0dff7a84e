/*
 * Loads image sources and inline XML nodes through a FormatDispatcher and caches each
 * FormattedResult, so repeated requests return the same object. Image sources are keyed by Uri,
 * and XML nodes by base URI, line and position. Dispose disposes the Source of each cached result
 * once, after which both Load overloads throw.
 */
using Dalronia.Configuration;
using Dalronia.Imaging.Metafiles;
using Dalronia.Export.Svg;
using Dalronia.IO;
using Dalronia.Xml;
using Dalronia.Xml.Css;
using Dalronia.Collections;

namespace Dalronia.Export
{
    internal partial class SourceResolver : System.IDisposable
    {
        private readonly RenderContext context;
        internal readonly FormatDispatcher loader;
        private readonly ResolverOptions options;
        /// <summary>
        /// Shared by both Load overloads; it holds every result that the disposer later releases.
        /// </summary>
        private readonly KeywordTable<FormattedResult> cache = new KeywordTable<FormattedResult>(false, new KeywordEntry<FormattedResult>[0]);
        private bool disposed;

        public SourceResolver(RenderContext context, FormatDispatcher loader)
        {
            this.context = context;
            this.loader = loader;
            // The configuration entry is cast to ResolverSettings, which throws if it holds
            // another type.
            this.options = new ResolverOptions((ResolverSettings)context.Config[ConfigurationKey.ResolverSettings], loader.Resolvers);
        }

        public ResolverOptions Options
        {
            get { return options; }
        }

        public FormattedResult Load(ImageSource source, Log log, BoundingBox bounds)
        {
            if (disposed)
                throw new System.InvalidOperationException("Object have been already disposed");

            FormattedResult result;
            // A null source skips the cache and is still passed to Append.
            if (source != null && cache.TryGetValue(source.Uri, out result))
                return result;

            DocumentReadOptions readOptions = new DocumentReadOptions(bounds, context, log);
            FormattedResult xdoc = this.Append(source, readOptions, log, bounds);

            // Only cacheable sources with a non-empty Uri are stored, so other results are rebuilt
            // on each call and are not disposed by Dispose.
            if (source != null && !string.IsNullOrEmpty(source.Uri) && source.IsCacheable)
                cache[source.Uri] = xdoc;

            return xdoc;
        }

        public FormattedResult Load(XmlNode node, XmlReadOptions xmlOptions, Log log, BoundingBox bounds, FormattedResult parent)
        {
            if (disposed)
                throw new System.InvalidOperationException("Object have been already disposed");

            // For example, "doc.xml#12#5". Two loads of the same node share one result even if
            // their parent or options differ.
            string key = string.Format("{0}#{1}#{2}", node.BaseURI, node.LineNumber, node.LinePosition);
            FormattedResult result;
            if (cache.TryGetValue(key, out result))
                return result;

            DocumentReadOptions readOptions = new DocumentReadOptions(bounds, context, log);
            readOptions.Parent = parent;
            FormattedResult xdoc = loader.Append(node, xmlOptions, readOptions, log, bounds);
            // Node results are always cached, unlike image sources.
            cache[key] = xdoc;

            return xdoc;
        }

        /// <summary>
        /// Goes straight to the loader and bypasses the cache.
        /// </summary>
        internal FormattedResult Append(ImageSource source, string mimeType, FormatSink sink, Log log, BoundingBox bounds)
        {
            return loader.Append(source, mimeType, sink, log, bounds);
        }

        public FormattedResult Append(ImageSource source, ReadOptions readOptions, Log log, BoundingBox bounds)
        {
            return loader.Append(source, readOptions, log, bounds);
        }

        public bool Exists(string mime)
        {
            return loader.IsKnownMime(mime);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!disposed)
            {
                // Disposes the Source of each cached result. The flag makes repeated Dispose calls
                // do nothing beyond SuppressFinalize.
                foreach (FormattedResult xdoc in cache.Values)
                    xdoc.Source.Dispose();

                disposed = true;
            }

            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
