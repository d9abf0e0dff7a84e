/*
 * Evaluates each operand's visibility once, counts how many are visible, and turns that count into
 * a result according to the kind.
 */
namespace Dalronia.Drawing.OptionalContent
{
    /// <summary>
    /// A visibility rule over several expressions; a null operand counts as visible.
    /// </summary>
    internal class OptionalContentPolicy : OptionalContentExpression
    {
        internal enum PolicyKind
        {
            AllOn,
            AnyOn,
            AllOff,
            AnyOff,
            And,
            Or,
            Xor
        }

        private readonly PolicyKind kind;
        private readonly OptionalContentExpression[] items;

        public OptionalContentPolicy(PolicyKind kind, OptionalContentExpression[] items)
        {
            this.kind = kind;
            this.items = items;
        }

        public PolicyKind Kind
        {
            get { return kind; }
        }

        public OptionalContentExpression[] Items
        {
            get { return items; }
        }

        /// <summary>
        /// Xor is true when an odd number of operands are visible, e.g. one of two.
        /// </summary>
        public override bool IsVisible(OptionalContentContext context)
        {
            // Every operand is evaluated, even after the result is settled; a null operand adds
            // one like a visible one.
            int on = 0;
            foreach (OptionalContentExpression item in items)
            {
                if (item == null || item.IsVisible(context))
                    on++;
            }
            switch (kind)
            {
                // And behaves as AllOn: with three operands, two visible gives false. An empty
                // list gives true.
                case PolicyKind.AllOn:
                case PolicyKind.And:
                    return on == items.Length;
                // Or behaves as AnyOn; an empty list gives false.
                case PolicyKind.AnyOn:
                case PolicyKind.Or:
                    return on > 0;
                // AllOff is true for an empty list as well, since zero are visible.
                case PolicyKind.AllOff:
                    return on == 0;
                // AnyOff: two of three visible gives true; an empty list gives false.
                case PolicyKind.AnyOff:
                    return on < items.Length;
                // Only Xor reaches here among the listed kinds: three of three visible gives 3 % 2
                // = 1, so true; none gives false.
                default:
                    return on % 2 == 1;
            }
        }
    }
}
