namespace Dalronia.Drawing
{
    internal partial class AffineTransform
    {
        /// <summary>
        /// Six numbers in the order m11 m12 m21 m22 dx dy, separated by spaces or commas;
        /// anything else fails and gives the identity.
        /// </summary>
        public static bool TryParse(DataSpan text, out AffineTransform result)
        {
            result = Identity;
            double[] m = new double[6];
            int i = 0;
            if (text == null)
                return false;
            for (int k = 0; k < 6; k++)
            {
                text.SkipChar(',', ref i);
                if (!text.SkipSpaces(ref i) || !text.ReadNumber(ref i, out m[k]))
                    return false;
            }
            if (text.SkipSpaces(ref i))
                return false;
            result = new AffineTransform(m[0], m[1], m[2], m[3], m[4], m[5]);
            return true;
        }
    }
}
