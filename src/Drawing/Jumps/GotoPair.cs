using System;

namespace Dalronia.Drawing.Jumps
{
    internal class GotoPair : JumpNodeBase
    {
        /// The label to go to
        private readonly JumpLabel label;

        /// The source this pair belongs to
        private readonly Dalronia.Imaging.Metafiles.FormattedResult source;

        /// <summary>
        /// Create a goto pair
        /// </summary>
        /// <param name="label">The label to go to</param>
        /// <param name="source">The source this pair belongs to</param>
        public GotoPair(JumpLabel label, Dalronia.Imaging.Metafiles.FormattedResult source)
        {
            this.label = label;
            this.source = source;
        }

        /// <summary>
        /// The label to go to
        /// </summary>
        public JumpLabel Label
        {
            get { return label; }
        }

        /// <summary>
        /// The source this pair belongs to
        /// </summary>
        public Dalronia.Imaging.Metafiles.FormattedResult Source
        {
            get { return source; }
        }

        /// <summary>
        /// Test for equality between two pairs
        /// </summary>
        /// <param name="other">The other pair</param>
        /// <returns>true if Equal</returns>
        public bool Equals(GotoPair other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(other, this))
            {
                return true;
            }

            // object.Equals treats two null parts as equal, so pairs built from null sources or
            // labels can still match.
            return object.Equals(source, other.source) &&
                object.Equals(label, other.label);
        }

        /// <summary>
        /// Determine whether this object is equal to another
        /// </summary>
        /// <param name="obj">The other pair</param>
        /// <returns>true if Equal</returns>
        public override bool Equals(object obj)
        {
            // A non-GotoPair or null argument becomes null here and so returns false.
            return Equals(obj as GotoPair);
        }

        /// <summary>
        /// Generate a Hash Code for this object
        /// </summary>
        /// <returns>The hash Code</returns>
        public override int GetHashCode()
        {
            // Equal pairs have equal sources and labels, so their hashes match. If Equals gains or
            // drops a part, change this line to match.
            return EqualityHelper.GetHashCode(source) ^ EqualityHelper.GetHashCode(label);
        }

        /// <summary>
        /// Convert the pair to a String
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            // Only the label is printed, so pairs with different sources can print the same text.
            return string.Format("goto:{0}", label);
        }
    }
}
