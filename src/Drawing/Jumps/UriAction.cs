namespace Dalronia.Drawing.Jumps
{
    /// <summary>
    /// A jump that opens a URI outside the document.
    /// </summary>
    internal class UriAction : JumpNodeBase
    {
        private readonly string uri;

        public UriAction(string uri)
        {
            this.uri = uri;
        }

        public string Uri
        {
            get { return uri; }
        }
    }
}
