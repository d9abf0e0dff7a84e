namespace Dalronia.Drawing
{
    using System;

    /// <summary>
    /// The key of a drawing layer: a path of levels, compared level by level, so that layers are
    /// drawn in key order and a nested key sorts just after its parent (e.g. 1 &lt; 1.5 &lt; 2).
    /// </summary>
    internal partial class Zoom2 : IEquatable<Zoom2>, IComparable<Zoom2>
    {
        public static readonly Zoom2 Empty = new Zoom2(new double[0]);

        private readonly double[] levels;

        public Zoom2(double level) : this(new[] { level })
        {
        }

        private Zoom2(double[] levels)
        {
            this.levels = levels;
        }

        public static Zoom2 Create(double level)
        {
            return new Zoom2(level);
        }

        public static Zoom2 Create(Zoom2 parent, Zoom2 child)
        {
            double[] levels = new double[parent.levels.Length + child.levels.Length];
            parent.levels.CopyTo(levels, 0);
            child.levels.CopyTo(levels, parent.levels.Length);
            return new Zoom2(levels);
        }

        public int CompareTo(Zoom2 other)
        {
            for (int i = 0; i < levels.Length && i < other.levels.Length; i++)
            {
                int result = levels[i].CompareTo(other.levels[i]);
                if (result != 0)
                    return result;
            }
            return levels.Length.CompareTo(other.levels.Length);
        }

        public bool Equals(Zoom2 other)
        {
            return !ReferenceEquals(other, null) && EqualityHelper.Equals(levels, other.levels);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Zoom2);
        }

        public override int GetHashCode()
        {
            return EqualityHelper.GetHashCode(levels);
        }

        public override string ToString()
        {
            return string.Join(".", Array.ConvertAll(levels, l => Formatter.Format("{0}", l)));
        }
    }
}
