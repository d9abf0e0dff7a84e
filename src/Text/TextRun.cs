namespace Dalronia.Text
{
    /// <summary>
    /// A place in built text: the text and the index of the character that follows the mark.
    /// </summary>
    internal class TextRun
    {
        private readonly TextObject owner;
        private readonly int index;

        public TextRun(TextObject owner, int index)
        {
            this.owner = owner;
            this.index = index;
        }

        public TextObject Owner
        {
            get { return owner; }
        }

        public int Index
        {
            get { return index; }
        }
    }
}
