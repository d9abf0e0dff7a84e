namespace Dalronia.Drawing
{
    /// <summary>
    /// Dash and gap lengths in turn; the last entry is the phase, e.g. { 3, 1, 0 }.
    /// </summary>
    internal class DashStyle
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
    }
}
