namespace Dalronia.Drawing
{
    /// <summary>
    /// Dash and gap lengths in turn, without a phase.
    /// </summary>
    internal class DashPattern
    {
        private readonly double[] dashes;

        public DashPattern(double[] dashes)
        {
            this.dashes = dashes;
        }

        public double[] Dashes
        {
            get { return dashes; }
        }
    }
}
