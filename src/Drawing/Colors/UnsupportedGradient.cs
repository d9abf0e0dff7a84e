/*
 * Reports this gradient colour space as not additive by overriding IsAdditive to return false.
 */
namespace Dalronia.Drawing.Colors
{
    #region UnsupportedGradient

    internal partial class UnsupportedGradient : ColorSpace
    {
        public override bool IsAdditive
        {
            get { return false; }
        }
    }

    #endregion
}
