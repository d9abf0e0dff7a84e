namespace Dalronia.Drawing
{
    internal abstract partial class LengthResolver
    {
        /// <summary>
        /// The length one Relative unit stands for. Like GetPercentOf, the default has none, so
        /// relative lengths resolve to NaN until a derived class supplies it.
        /// </summary>
        protected virtual double GetReferenceLength()
        {
            return double.NaN;
        }
    }
}
