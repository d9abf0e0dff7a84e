namespace Dalronia.Imaging.Metafiles
{
    using System.Collections.Generic;
    using Dalronia.IO;

    /// <summary>
    /// The document produced from one input source; links and labels record the one they belong
    /// to.
    /// </summary>
    internal class FormattedResult
    {
        private readonly ImageSource source;
        private readonly List<ImagePage> pages = new List<ImagePage>();

        public FormattedResult(ImageSource source)
        {
            this.source = source;
        }

        public ImageSource Source
        {
            get { return source; }
        }

        public List<ImagePage> Pages
        {
            get { return pages; }
        }
    }
}
