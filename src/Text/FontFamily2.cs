namespace Dalronia.Text
{
    /// <summary>
    /// A font family asked for by name, e.g. "Times New Roman".
    /// </summary>
    internal class FontFamily2
    {
        private readonly string name;

        public FontFamily2(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}
