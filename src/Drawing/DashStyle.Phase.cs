namespace Dalronia.Drawing
{
    internal partial class DashStyle
    {
        /// <summary>
        /// The dashes with the phase appended.
        /// </summary>
        public DashStyle(double[] dashes, double phase)
            : this(new double[dashes.Length + 1])
        {
            dashes.CopyTo(this.dashes, 0);
            this.dashes[dashes.Length] = phase;
        }
    }
}
