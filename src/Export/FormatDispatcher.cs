/*
 * Picks a reader for an incoming image source and returns its FormattedResult, falling back to
 * FallbackReader when nothing handles it. The two Register overloads fill lookup tables: formats
 * by name, lower-cased extension and MIME type, and XML formats by root element, plus the root
 * list and tag map that every XmlParser is built from. Append with a format name goes straight to
 * that format. Append without one tries the content type, then the extension, then an XML parse
 * dispatched by root element, then each plain format in registration order.
 */
namespace Dalronia.Export
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Dalronia.Collections;
    using Dalronia.IO;
    using Dalronia.Imaging.Metafiles;
    using Dalronia.Export.Svg;
    using Dalronia.Text;
    using Dalronia.Xml;
    using Dalronia.Mapping;

    internal class FormatDispatcher
    {
        private readonly BoundedCache nameTable;
        private readonly XmlContext xmlContext;
        private readonly FallbackReader fallbackReader;
        private readonly List<RootElement> rootElements;
        private readonly bool cacheParsers;
        private readonly CountedMap<string, InputFormat> formatsByExtension = new CountedMap<string, InputFormat>();
        private readonly CountedMap<string, InputFormat> formatsByMime = new CountedMap<string, InputFormat>();
        private readonly List<InputFormat> inputFormats = new List<InputFormat>();
        private readonly CountedMap<RootElement, XmlInputFormat> xmlFormatsByRoot = new CountedMap<RootElement, XmlInputFormat>();
        internal IndexedSet<RootElement> rootIndex = new IndexedSet<RootElement>();
        /// <summary>
        /// Holds plain and XML formats alike; the first format registered under a name keeps it,
        /// and later formats with the same name are not stored here.
        /// </summary>
        internal CountedMap<string, FormatDescriptor> formatsByName = new CountedMap<string, FormatDescriptor>();
        /// <summary>
        /// Entries are stored exactly as the format gives them, unlike formatsByMime, whose keys
        /// are lower-cased.
        /// </summary>
        private readonly List<string> xmlMimeTypes = new List<string>();
        private readonly BaseLocation storage;
        private readonly FontSource resolvers;

        public FormatDispatcher(bool cacheParsers, BaseLocation storage, FontSource resolvers)
        {
            this.cacheParsers = cacheParsers;

            this.fallbackReader = new FallbackReader();
            // This table is shared by xmlContext and by every XmlParser that GetXmlParser builds.
            this.nameTable = new BoundedCache(4861, true) { EnableMetadata = true };
            this.xmlContext = new XmlContext(this.nameTable);
            this.rootElements = new List<RootElement>(7);
            tagMap = new CountedMap<Tag, Tag>();
            this.xmlParser = null;

            // The finally block disposes the resource stream even when LocaleData.Create throws; a
            // missing resource makes the constructor throw, so no dispatcher exists without locale
            // data.
            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("locales.xml");
            try
            {
                if (resource == null)
                {
                    throw new InvalidOperationException("Resources don't contain locales.xml");
                }
                System.Xml.XmlReader reader = System.Xml.XmlReader.Create(resource);
                this.locales = LocaleData.Create(reader);
            }
            finally
            {
                if (resource != null)
                    resource.Dispose();
            }

            this.storage = storage ?? new BaseLocation(cacheParsers);

            // When no font source is given, one is built with the storage resolver registered
            // before the system resolver, and each resolver is handed the FontSource it is being
            // added to.
            if (resolvers == null)
            {
                resolvers = new FontSource();
                resolvers.Register(FontResolver.CreateStorageResolver(this.storage, resolvers));
                resolvers.Register(FontResolver.CreateSystemResolver(resolvers));
            }
            this.resolvers = resolvers;
        }

        public bool CacheParsers
        {
            get { return cacheParsers; }
        }

        public FontSource Resolvers
        {
            get { return resolvers; }
        }

        public BaseLocation Storage
        {
            get { return storage; }
        }

        public BoundedCache NameTable
        {
            get { return nameTable; }
        }

        public XmlContext XmlContext
        {
            get { return xmlContext; }
        }

        public LocaleData Locales
        {
            get { return locales; }
        }

        /// <summary>
        /// Регистрирует формат для входящих текстовых документов.
        /// </summary>
        public void Register(InputFormat format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // A duplicate name is skipped here, but the format is still added to inputFormats and
            // the extension and MIME maps below.
            if (!formatsByName.ContainsKey(format.Name))
            {
                formatsByName.Add(format.Name, format);
            }
            // This list order is the order of the last-resort probe in the auto-detecting Append.
            this.inputFormats.Add(format);

            var formatExtensions = format.FileExtensions;
            if (formatExtensions != null)
            {
                foreach (var item in formatExtensions)
                {
                    // Example: if two formats both list ".abc", the first adds the entry, the
                    // second sets it to null, and a third finds the key present and leaves it
                    // null, so ".abc" stays ambiguous.
                    var ext = item.ToLowerInvariant();
                    // An extension claimed by two formats is set to a null entry, making it
                    // ambiguous; lookups pass over such an entry.
                    if (formatsByExtension.ContainsKey(ext))
                        formatsByExtension[ext] = null;
                    else
                        formatsByExtension.Add(ext, format);
                }
            }

            var formatMimeTypes = format.MimeTypes;
            if (formatMimeTypes != null)
            {
                foreach (var item in formatMimeTypes)
                {
                    var mime = item.ToLowerInvariant();
                    // Same rule as for extensions: a MIME type claimed twice keeps a null entry
                    // and is never matched.
                    if (formatsByMime.ContainsKey(mime))
                        formatsByMime[mime] = null;
                    else
                        formatsByMime.Add(mime, format);
                }
            }
        }

        /// <summary>
        /// Returns null when no format is registered under the name.
        /// </summary>
        public FormatDescriptor FindFormat(string formatName)
        {
            FormatDescriptor format;
            formatsByName.TryGetValue(formatName, out format);
            return format;
        }

        /// <summary>
        /// Регистрирует формат для входящих XML документов.
        /// </summary>
        public void Register(XmlInputFormat format)
        {
            if (format.RootElements == null)
            {
                throw new InvalidOperationException("IXmlInputFormat should have root elements.");
            }

            // XML formats are not put in inputFormats or the extension and MIME maps, so they are
            // reached only by name or by root element.
            if (!formatsByName.ContainsKey(format.Name))
            {
                formatsByName.Add(format.Name, format);
            }

            // Each root joins three tables: the root-to-format map used by Append(XmlNode), the
            // root list that XmlParser receives, and rootIndex keyed by root.Key.
            foreach (RootElement root in format.RootElements)
            {
                xmlFormatsByRoot.Add(root, format);
                this.rootElements.Add(root);
                this.rootIndex.Set(root.Key, root);
            }

            // Tag pairs from every XML format are merged into the one tagMap passed to each
            // XmlParser.
            foreach (KeyValuePair<Tag, Tag> pair in format.TagMap)
            {
                tagMap.Add(pair.Key, pair.Value);
            }

            var formatMimeTypes = format.MimeTypes;
            if (formatMimeTypes != null)
            {
                foreach (var item in formatMimeTypes)
                {
                    this.xmlMimeTypes.Add(item);
                }
            }
        }

        /// <summary>
        /// Retrieves the MIME type and charset from the specified <c>contentType</c> string.
        /// </summary>
        /// <param name="contentType">
        /// Content type of the data in a data source or an empty string.
        /// </param>
        /// <param name="mime">
        /// An MIME type.
        /// </param>
        /// <param name="charset">Name of the source encoding or null.</param>
        public static void SplitMime(string contentType, out string mime, out string charset)
        {
            // Examples: "text/xml; charset=utf-8" gives mime "text/xml" and charset "utf-8";
            // "text/xml" matches with an empty charset group, so charset is "" rather than null;
            // "text/xml;charset=utf-8" has no space and does not match, so mime is the whole
            // string and charset stays null.
            charset = mime = null;
            if (String.IsNullOrEmpty(contentType))
            {
                return;
            }

            Match match = MimeTypeWithCharsetRegex.Match(contentType);
            if (match.Success)
            {
                mime = match.Groups["mime"].Value;
                charset = match.Groups["charset"].Value;
            }
            else
            {
                mime = contentType;
            }
        }

        public FormattedResult Append(ImageSource source, string formatName, ReadOptions options, Log log, BoundingBox bounds)
        {
            if (source == null)
            {
                return this.fallbackReader.Read(source, options, log, bounds);
            }
            FormatDescriptor format;
            if (!this.formatsByName.TryGetValue(formatName, out format))
            {
                throw new InvalidOperationException("Unknown input format.");
            }

            // A format that can read raw input is tried first; for an XML-capable format a
            // seekable stream is set back to the start before reading.
            if (format is InputFormat)
            {
                if (format is XmlInputFormat && source.GetStream().CanSeek)
                {
                    source.GetStream().Position = 0L;
                }

                // A null result means the format declined the input, so an XML-capable format
                // still gets its XML path below.
                FormattedResult input = ((InputFormat)format).Read(source, options, log, bounds);
                if (input != null)
                {
                    return input;
                }
            }

            if (format is XmlInputFormat)
            {
                if (format is InputFormat)
                {
                    source.Rewind(); //перемещаем позицию в начало.
                }
                var xmlParser = this.GetXmlParser();
                ParseResult parsed;
                try
                {
                    // Any exception thrown while parsing is swallowed and treated as no result, so
                    // bad XML ends in the fallback reader.
                    parsed = xmlParser.Parse(source, log);
                }
                catch
                {
                    parsed = null;
                }
                // The parsed document is used only when its root element is registered to this
                // very format; a root that belongs to another format falls through to the fallback
                // reader.
                if (parsed != null && Object.ReferenceEquals(this.xmlFormatsByRoot[parsed.Root.Name], format))
                {
                    return this.Append(parsed.Root, parsed.Options, options, log, bounds);
                }
            }

            return this.fallbackReader.Read(source, options, log, bounds);
        }

        public FormattedResult Append(ImageSource source, ReadOptions options, Log log, BoundingBox bounds)
        {
            //try to identify format by contentType
            //if can't identify then by ext
            //if can't identify then by xml parsing and registered formats
            if (source == null)
            {
                return this.fallbackReader.Read(source, options, log, bounds);
            }

            InputFormat format;
            string mime;
            string charset;
            // The charset part is split off and not used for the lookup.
            SplitMime(source.ContentType, out mime, out charset);
            // An ambiguous MIME type maps to null and is passed over like an unknown one.
            if (!String.IsNullOrEmpty(mime) && this.formatsByMime.TryGetValue(mime.ToLowerInvariant(), out format) && format != null)
            {
                var mimeInput = format.Read(source, options, log, bounds);
                if (mimeInput != null)
                    return mimeInput;
                
                if (!source.IsFullyRead) //если файл полностью прочитан, то продолжаем поиск в других форматах иначе падаем на формат по умолчанию.
                    return this.fallbackReader.Read(source, options, log, bounds);
            }

            if (source.HasExtension && this.formatsByExtension.TryGetValue(source.Extension, out format) && format != null)
            {
                var extensionInput = format.Read(source, options, log, bounds);
                if (extensionInput != null)
                    return extensionInput;
                if (!source.IsFullyRead) //если файл полностью прочитан, то продолжаем поиск в других форматах иначе падаем на формат по умолчанию.
                    return this.fallbackReader.Read(source, options, log, bounds);
            }

            //fallback using xml parsing
            source.Rewind();
            // An empty stream skips the XML parse and the plain-format probe.
            if (source.GetStream().Length == 0)
            {
                return this.fallbackReader.Read(source, options, log, bounds);
            }
            var xmlParser = this.GetXmlParser();
            // Unlike the named overload, exceptions from Parse are not caught here and reach the
            // caller.
            var parsed = xmlParser.Parse(source, log);
            if (parsed != null)
            {
                // Dispatch happens whenever parsing succeeds; if no format owns the root element,
                // Append(XmlNode) hands it to the fallback reader.
                return this.Append(parsed.Root, parsed.Options, options, log, bounds);
            }

            //fallback using parsers
            FormattedResult result = null;
            // Each plain format is tried in registration order, with a rewind before each so every
            // reader starts at the beginning; the first non-null result wins.
            foreach (InputFormat parser in this.inputFormats)
            {
                source.Rewind();
                var input = parser.Read(source, options, log, bounds);
                if (input != null)
                {
                    result = input;
                    break;
                }
            }
            return result ?? this.fallbackReader.Read(source, options, log, bounds);
        }

        internal bool IsKnownMime(string contentType)
        {
            // Comparison is exact, so "Text/XML" does not match an entry registered as "text/xml".
            if (xmlMimeTypes.Contains(contentType))
                return true;

            // formatsByMime keys are lower-case, so only lower-case input matches here; a type
            // claimed by two formats still counts as known, because its key stays with a null
            // value.
            return formatsByMime.ContainsKey(contentType);
        }

        /// <summary>
        /// Returns the <see cref="XmlParser"/>, that parses XML documents.
        /// </summary>
        public XmlParser GetXmlParser()
        {
            // When cacheParsers is false a new parser is built on every call and nothing is stored;
            // only when it is true is a single parser created once and reused.
            if (!cacheParsers)
            {
                // Each uncached parser shares nameTable, rootElements, tagMap and the context's
                // name indexes with every other parser built here.
                return new XmlParser(rootElements, nameTable, this, tagMap, this.xmlContext.NameIndexes);
            }
            else
            {
                if (this.xmlParser == null)
                    this.xmlParser = new XmlParser(rootElements, nameTable, this, tagMap, this.xmlContext.NameIndexes);
                return this.xmlParser;
            }
        }

        /// <summary>
        /// Возвращает документ, разобранный форматом его корневого элемента;
        /// если формат не найден, то используется <see cref="FallbackReader"/>.
        /// </summary>
        public FormattedResult Append(XmlNode node, XmlReadOptions xmlOptions, ReadOptions options, Log log, BoundingBox bounds)
        {
            XmlInputFormat format;
            // Lookup is by the node's name; an unregistered root goes to the fallback reader.
            if (xmlFormatsByRoot.TryGetValue(node.Name, out format))
            {
                return format.Read(node, xmlOptions, options, log, bounds);
            }

            return this.fallbackReader.Read(node, xmlOptions, options, log, bounds);
        }

        /// <summary>
        /// Only "type/subtype" or "type/subtype; charset=name" with exactly one space matches,
        /// using letters, digits and hyphens; "image/svg+xml" contains '+', so SplitMime returns it
        /// whole.
        /// </summary>
        private static readonly Regex MimeTypeWithCharsetRegex = new Regex(
            @"^(?<mime>[A-Za-z0-9\-]+/[A-Za-z0-9\-]+)(; charset=(?<charset>[A-Za-z0-9\-]+))?$",
            RegexOptions.Compiled);

        /// <summary>
        /// Локали.
        /// </summary>
        private readonly LocaleData locales;
        /// <summary>
        /// Таблица преобразования мапленных тегов из источнико в шаблон.
        /// </summary>
        private readonly CountedMap<Tag, Tag> tagMap;
        /// <summary>
        /// Глобальный разборщик шаблонов.
        /// </summary>
        private XmlParser xmlParser;
    }
}
