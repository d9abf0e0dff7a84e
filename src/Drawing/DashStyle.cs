namespace Dalronia.Drawing
{
    /// <summary>
    /// Dash and gap lengths in turn; the last entry is the phase, e.g. { 3, 1, 0 }.
    /// </summary>
    internal partial class DashStyle
    {
        private readonly double[] dashes;

        public DashStyle(double[] dashes)
        {
            this.dashes = dashes;
        }

        public double[] Dashes
        {
            get { return dashes; }
        }

        public override bool Equals(object obj)
        {
            DashStyle other = obj as DashStyle;
            return other != null && EqualityHelper.Equals(dashes, other.dashes);
        }

        public override int GetHashCode()
        {
            return EqualityHelper.GetHashCode(dashes);
        }
    }
}
