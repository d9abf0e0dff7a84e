/*
 * Holds a link's clickable area, its text, the action it runs and the optional-content expression
 * governing it. All four are set once in the constructor and exposed read-only, unchecked, so any
 * may be null.
 */
namespace Dalronia.Drawing
{
    using Dalronia.Drawing.Annotations;
    using Dalronia.Drawing.OptionalContent;

    /// <summary>
    /// A clickable area and what following it does.
    /// </summary>
    internal class Link : IAnnotation
    {
        private readonly IGeometry position;
        private readonly string contents;
        /// <summary>
        /// Any JumpNodeBase, for example a UriAction that opens a URI outside the document.
        /// </summary>
        private readonly JumpNodeBase action;
        /// <summary>
        /// Decided by calling IsVisible with an OptionalContentContext; an entry names one layer, a
        /// policy combines several.
        /// </summary>
        private readonly OptionalContentExpression optionalContent;

        public Link(IGeometry position, string contents, JumpNodeBase action, OptionalContentExpression optionalContent)
        {
            this.position = position;
            this.contents = contents;
            this.action = action;
            this.optionalContent = optionalContent;
        }

        public IGeometry Position
        {
            get { return position; }
        }

        public string Contents
        {
            get { return contents; }
        }

        public JumpNodeBase Action
        {
            get { return action; }
        }

        public OptionalContentExpression OptionalContent
        {
            get { return optionalContent; }
        }
    }
}
