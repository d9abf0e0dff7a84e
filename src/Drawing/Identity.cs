/*
 * Returns every value and flag unchanged, for callers that need an IUnitConverter of doubles when
 * values are already in target units; holding no state, it is shared through Instance.
 */
namespace Dalronia.Drawing
{
    /// <summary>
    /// The converter that changes nothing.
    /// </summary>
    internal class Identity : IUnitConverter<double, double>
    {
        public static readonly Identity Instance = new Identity();

        public double GetX(double value) { return value; }
        public double GetY(double value) { return value; }
        public double GetWidth(double value) { return value; }
        public double GetHeight(double value) { return value; }
        public double GetRadius(double value) { return value; }
        public double GetCustomLength(double value) { return value; }
        public bool ResolveFlag(bool flag) { return flag; }
    }
}
