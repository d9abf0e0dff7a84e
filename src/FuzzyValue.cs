/*
 * Represents a number as a min, mid and max triple with a priority, and combines such numbers into
 * values looked up by two boolean flags. Data holds one triple and settles conflicts through Merge
 * and Reconcile: the higher priority wins, equal priorities compare mid, and ForcePriority adds
 * bounds. Builders collect component writes tagged with levels, put the bounds back in order, and
 * can intern the result in a counted set so equal values share one instance. SingleFuzzyValue
 * wraps one Data with an inverted flag. Group holds four Data slots and folds other values in
 * through UnionWith and IntersectWith, with ZeroNumber and Empty used as shared markers compared
 * by reference.
 */
using System;
using Dalronia.Collections;

namespace Dalronia
{
    /// <summary>
    /// Base for values that return a Data for each pair of boolean flags through the indexer. The
    /// subclasses declared inside it are SingleFuzzyValue and Group.
    /// </summary>
    internal abstract class FuzzyValue
    {
        /// <summary>
        /// A bounds triple with a priority. Equals and GetHashCode compare by value, but operator
        /// == is not overloaded, so every == against ZeroNumber or between slots in this file tests
        /// for the same instance.
        /// </summary>
        public class Data : IEquatable<Data>
        {
            /// <summary>
            /// Internal so the builders and merge logic can read the bounds directly; mid is what
            /// decides between two values of equal ordinary priority.
            /// </summary>
            internal double min, mid, max;
            int priority;

            /// <summary>
            /// Reached only through the implicit base call of FuzzyNumberBuilder; the fields stay
            /// zero until the builder's Reset copies its seed.
            /// </summary>
            private Data()
            {
            }

            /// <summary>
            /// Copies the builder's current components into a separate plain instance, so the
            /// result does not change when the builder is reused.
            /// </summary>
            private Data(FuzzyNumberBuilder builder)
            {
                this.min = builder.min;
                this.mid = builder.mid;
                this.max = builder.max;
                this.priority = builder.priority;
            }

            /// <summary>
            /// Stores the bounds as given. Unlike the builder's Normalize, this constructor does
            /// not put them in order.
            /// </summary>
            public Data(double min, double mid, double max, int priority)
            {
                this.max = max;
                this.min = min;
                this.mid = mid;
                this.priority = priority;
            }

            public Data(double value, int priority)
            {
                this.min = this.mid = this.max = value;
                this.priority = priority;
            }

            public double Min
            {
                get
                {
                    return this.min;
                }
            }

            public double Mid
            {
                get
                {
                    return this.mid;
                }
            }

            public double Max
            {
                get
                {
                    return this.max;
                }
            }

            public int Priority
            {
                get
                {
                    return this.priority;
                }
            }

            /// <summary>
            /// Interpolates across the triple, with position -1 at min, 0 at mid and 1 at max,
            /// clamped outside that range. Example for 2;4;8: position -0.5 gives 2 + 0.5*2 = 3,
            /// and 0.25 gives 4 + 0.25*4 = 5.
            /// </summary>
            public double GetLength(double position)
            {
                if (position <= -1.0d)
                    return this.min;
                if (position <= 0.0d)
                    return this.min + (1.0d + position) * (this.mid - this.min);
                if (position <= 1.0d)
                    return this.mid + position * (this.max - this.mid);
                return this.max;
            }

            /// <summary>
            /// Ignores priority, so ZeroNumber and an all-zero triple of any priority both count as
            /// zero.
            /// </summary>
            public bool IsZero()
            {
                return
                    this.min == 0.0d &&
                    this.mid == 0.0d &&
                    this.max == 0.0d;
            }

            public override string ToString()
            {
                // Checks by reference, so an all-zero triple that is a different instance prints
                // as numbers.
                if (object.ReferenceEquals(this, ZeroNumber))
                    return "#empty";
                // Equal bounds print once, with two decimals, and ForcePriority prints as "force".
                // Example: 1.5 at priority 3 gives "1.50[3]".
                if (this.min == this.mid && this.mid == this.max)
                    return string.Format("{0:f2}[{1}]", this.min, this.priority == ForcePriority ? "force" : this.priority.ToString());
                return string.Format("{0:f2};{1:f2};{2:f2}[{3}]", this.min, this.mid, this.max, this.priority == ForcePriority ? "force" : this.priority.ToString());
            }

            /// <summary>
            /// Uses double.Equals, so NaN matches NaN. The runtime type is not compared, so a
            /// builder equals a plain Data with the same components, and the pooled lookups in
            /// Create depend on that.
            /// </summary>
            public bool Equals(Data other)
            {
                if (object.ReferenceEquals(null, other))
                    return false;
                if (object.ReferenceEquals(this, other))
                    return true;
                return
                    priority == other.priority &&
                    this.min.Equals(other.min) &&
                    this.mid.Equals(other.mid) &&
                    this.max.Equals(other.max);
            }

            public override bool Equals(object other)
            {
                if (object.ReferenceEquals(null, other))
                    return false;
                if (object.ReferenceEquals(this, other))
                    return true;
                return Equals(other as Data);
            }

            /// <summary>
            /// Combines the same four fields that Equals compares, so equal values hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = this.min.GetHashCode();
                hash = hash * 397 ^ this.mid.GetHashCode();
                hash = hash * 397 ^ this.max.GetHashCode();
                hash = hash * 397 ^ priority;
                return hash;
            }

            /// <summary>
            /// Rewrites the pair in place so that at most one side keeps a value: the
            /// lower-priority side becomes ZeroNumber. A null or ZeroNumber first changes nothing,
            /// and two equal ForcePriority values are both left unchanged.
            /// </summary>
            public static void Reconcile(ref Data first, ref Data second)
            {
                if (first == null || first == ZeroNumber)
                    return;

                if (first.priority < second.priority)
                {
                    first = ZeroNumber;
                    return;
                }
                if (first.priority > second.priority)
                {
                    second = ZeroNumber;
                    return;
                }
                // Example: first 1;5;9 and second 3;5;12, both priority 2, have equal mids, so
                // second becomes 3;5;9 and first becomes ZeroNumber.
                if (first.priority != ForcePriority)
                {
                    // The larger mid survives and is moved into second, so on this path the winner
                    // always ends up in second.
                    if (first.mid > second.mid)
                    {
                        second = first;
                        first = ZeroNumber;
                        return;
                    }
                    if (first.mid < second.mid)
                    {
                        first = ZeroNumber;
                        return;
                    }
                    double low = Math.Max(first.min, second.min);
                    double high = Math.Min(first.max, second.max);
                    second = new Data(low, first.mid, high, first.priority);
                    first = ZeroNumber;
                }
            }

            /// <summary>
            /// Picks or builds a winner without changing either input, and it often returns one of
            /// the inputs itself. Because ZeroNumber has priority int.MinValue, Merge(x,
            /// ZeroNumber) and Merge(ZeroNumber, x) both return x whenever x has any higher
            /// priority.
            /// </summary>
            public static Data Merge(Data first, Data second)
            {
                if (first.priority < second.priority)
                    return second;
                // At this point first.priority >= second.priority, so both must be int.MinValue;
                // first is returned.
                if (first.priority == int.MinValue)
                    return first;
                if (first.priority > second.priority)
                    return first;
                // Equal force values add up component by component unless one side is all zero.
                // Example: 1;2;3 and 4;5;6 give 5;7;9.
                if (first.priority == ForcePriority)
                {
                    if (first.IsZero())
                        return second;
                    if (second.IsZero())
                        return first;
                    return new Data(first.min + second.min, first.mid + second.mid, first.max + second.max, ForcePriority);
                }
                // For equal ordinary priorities, the larger mid wins outright.
                if (first.mid > second.mid)
                    return first;
                if (first.mid < second.mid)
                    return second;
                // With equal mids the bounds shrink to the overlap, and an input is reused if it
                // already equals that overlap. Example: 1;5;9 and 3;5;12 give low 3 and high 9;
                // neither input matches, so the result is a new 3;5;9.
                double low = Math.Max(first.min, second.min);
                double high = Math.Min(first.max, second.max);
                if (first.min == low && first.max == high)
                    return first;
                if (second.min == low && second.max == high)
                    return second;
                return new Data(low, first.mid, high, first.priority);
            }

            /// <summary>
            /// Changes this instance in place. A pooled instance from Create can be held in several
            /// places, and every holder sees the new value. Example: 2;4;8 at position 0.5 becomes
            /// 6;6;6.
            /// </summary>
            public void Collapse(double position)
            {
                this.min = this.mid = this.max = GetLength(position);
            }

            /// <summary>
            /// A Data that can be changed while a value is assembled. Each component has a level,
            /// and a write only takes effect if its level is at least the current one. Higher-level
            /// writes therefore override lower ones, and at equal level the last write wins.
            /// </summary>
            public class FuzzyNumberBuilder : Data
            {
                /// <summary>
                /// Level 0 means the component still comes from the seed, and Normalize relies on
                /// that.
                /// </summary>
                private int minLevel;
                private int midLevel;
                private int maxLevel;
                private int priorityLevel;

                /// <summary>
                /// Optional pool of counted instances; when it is null, Create returns a fresh copy
                /// each time.
                /// </summary>
                readonly Set<Data> set;
                /// <summary>
                /// Value restored by Reset. It must be non-null, because Reset reads its fields.
                /// </summary>
                readonly Data seed;

                public FuzzyNumberBuilder(Set<Data> set, Data seed)
                {
                    this.set = set;
                    this.seed = seed;
                    // Runs after the parameterless base constructor and installs the seed with all
                    // levels at 0.
                    Reset();
                }

                /// <summary>
                /// Example: ApplyMin(3, 2) followed by ApplyMin(1, 1) leaves min at 3, and a later
                /// ApplyMin(4, 2) sets it to 4.
                /// </summary>
                public void ApplyMin(double min, int level)
                {
                    if (level >= minLevel)
                    {
                        this.min = min;
                        minLevel = level;
                    }
                }

                public void ApplyMid(double mid, int level)
                {
                    if (level >= midLevel)
                    {
                        this.mid = mid;
                        midLevel = level;
                    }
                }

                public void ApplyMax(double max, int level)
                {
                    if (level >= maxLevel)
                    {
                        this.max = max;
                        maxLevel = level;
                    }
                }

                public void ApplyPriority(int value, int level)
                {
                    if (level >= priorityLevel)
                    {
                        this.priority = value;
                        priorityLevel = level;
                    }
                }

                public Data Seed
                {
                    get { return seed; }
                }

                /// <summary>
                /// Overwrites all components whatever their current levels, then sets every level
                /// to the given one, so later Apply calls are measured against it.
                /// </summary>
                public void Set(Data source, int level)
                {
                    min = source.min;
                    mid = source.mid;
                    max = source.max;
                    this.priority = source.priority;

                    minLevel =
                    midLevel =
                    maxLevel =
                    priorityLevel = level;
                }

                /// <summary>
                /// Goes through the level-guarded setters, so each chosen component may refuse the
                /// value; priority is not touched.
                /// </summary>
                public void Set(double value, bool min, bool mid, bool max, int level)
                {
                    if (min)
                        ApplyMin(value, level);
                    if (mid)
                        ApplyMid(value, level);
                    if (max)
                        ApplyMax(value, level);
                }

                /// <summary>
                /// With all levels at 0, any later Apply call with a non-negative level will take
                /// effect.
                /// </summary>
                public void Reset()
                {
                    Set(seed, 0);
                }

                /// <summary>
                /// Puts the bounds into min &lt;= mid &lt;= max order, and in each conflict the
                /// component with the higher level wins.
                /// </summary>
                public void Normalize()
                {
                    // Bounds that were never written follow an explicitly set mid. Example: seed
                    // 0;0;0 with ApplyMid(5, 1) becomes 5;5;5, not 0;5;0.
                    if (minLevel == 0 && midLevel > 0)
                        min = mid;
                    if (maxLevel == 0 && midLevel > 0)
                        max = mid;

                    if (min > max)
                    {
                        // On equal levels, min is kept and max is lowered to it.
                        if (maxLevel > minLevel)
                            min = max;
                        else
                            max = min;
                    }

                    if (min > mid)
                    {
                        // Example: min 7 at level 2, mid 5 at level 1 and max 10 give mid 7, so
                        // the result is 7;7;10. On equal levels mid wins.
                        if (minLevel > midLevel)
                            mid = min;
                        else
                            min = mid;
                    }

                    if (max < mid)
                    {
                        // On equal levels mid wins here too, and max is raised to it.
                        if (maxLevel > midLevel)
                            mid = max;
                        else
                            max = mid;
                    }
                }

                public Data Create()
                {
                    // Normalizing first makes the pool lookup see the final components.
                    Normalize();
                    if (set != null)
                    {
                        // The builder itself is the lookup key; this works because equality
                        // ignores the runtime type.
                        int hash = set.GetHashCode(this);
                        int idx = set.FindIndex(this, hash);
                        if (idx != -1)
                        {
                            // Taken by ref so that the increment lands in the stored entry; the
                            // entry's value counts how many times the instance has been handed
                            // out.
                            ref CountedMap<Data, int>.CountedEntry entry = ref set.entries[idx];
                            entry.value++;
                            return set.entries[idx].key;
                        }
                        // Stores a separate copy, because the builder itself will keep changing.
                        Data pooled = new Data(this);
                        set.Insert(hash, pooled, 1);
                        return pooled;
                    }
                    // The builder is reset to its seed only on this path; the pooled paths leave
                    // its components as they are.
                    Data result = new Data(this);
                    Reset();
                    return result;
                }
            }
        }

        /// <summary>
        /// One Data plus an inverted flag. When the flag is off, every flag pair returns the same
        /// Data. When it is on, only (false, false) returns the data and every other pair returns
        /// ZeroNumber.
        /// </summary>
        public class SingleFuzzyValue : FuzzyValue, IEquatable<SingleFuzzyValue>
        {
            private readonly Data data;
            /// <summary>
            /// Not readonly, so the builder subclass can change it.
            /// </summary>
            private bool inverted;

            public SingleFuzzyValue(Data data, bool inverted)
            {
                this.data = data;
                this.inverted = inverted;
            }

            public override Data this[bool first, bool second]
            {
                get
                {
                    if (!inverted || (!first && !second))
                        return data;
                    return ZeroNumber;
                }
            }

            public override bool IsInverted
            {
                get { return inverted; }
            }

            public Data Data
            {
                get { return data; }
            }

            /// <summary>
            /// Empty by identity, or inverted with ZeroNumber or an all-zero triple at priority 0.
            /// A value that is not inverted is never empty here, even with zero data.
            /// </summary>
            public override bool IsEmpty
            {
                get
                {
                    if (this == Empty ||
                        (data == ZeroNumber && inverted))
                        return true;
                    return data.IsZero() && data.Priority == 0 && inverted;
                }
            }

            public bool Equals(SingleFuzzyValue other)
            {
                if (object.ReferenceEquals(null, other))
                    return false;
                if (object.ReferenceEquals(this, other))
                    return true;
                // Both the flag and the data must match.
                return other.inverted == inverted && EqualityHelper.Equals<Data>(other.data, data);
            }

            public override bool Equals(object other)
            {
                if (object.ReferenceEquals(null, other))
                    return false;
                if (object.ReferenceEquals(this, other))
                    return true;
                return Equals(other as SingleFuzzyValue);
            }

            public override int GetHashCode()
            {
                // Hashes the same two fields that Equals compares.
                int hash = 0;
                hash = hash * 397 ^ data.GetHashCode();
                hash = hash * 397 ^ inverted.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                if (object.ReferenceEquals(this, Empty))
                    return "#empty";
                // Inverted values get a "?" suffix, for example "2.00[1]?".
                if (inverted)
                    return data + "?";
                return data.ToString();
            }

            /// <summary>
            /// Keeps a FuzzyNumberBuilder in the inherited data field, so component writes go
            /// through its levels, and tracks a separate level for the flag.
            /// </summary>
            public class SingleFuzzyValueBuilder : SingleFuzzyValue
            {
                private int invertedLevel;

                readonly Set<SingleFuzzyValue> set;
                readonly SingleFuzzyValue seed;

                /// <summary>
                /// The base constructor stores the data builder with the flag on, and Reset then
                /// overwrites both from the seed. The seed must be non-null.
                /// </summary>
                public SingleFuzzyValueBuilder(Data.FuzzyNumberBuilder data, Set<SingleFuzzyValue> set, SingleFuzzyValue seed)
                    : base(data, true)
                {
                    this.set = set;
                    this.seed = seed;
                    Reset();
                }

                public void ApplyInverted(bool inverted, int level)
                {
                    if (level >= invertedLevel)
                    {
                        this.inverted = inverted;
                        invertedLevel = level;
                    }
                }

                /// <summary>
                /// Copies the source through an affine map x*scale + add at one level. Example:
                /// 1;2;3 with scale 2 and add 1 gives 3;5;7. An order reversed by a negative scale
                /// is left for Normalize in Create to settle.
                /// </summary>
                public void ApplyTransformed(SingleFuzzyValue source, int level, double add, double scale)
                {
                    ApplyInverted(source.inverted, level);
                    Data.ApplyMin(source.data.min * scale + add, level);
                    Data.ApplyMid(source.data.mid * scale + add, level);
                    Data.ApplyMax(source.data.max * scale + add, level);
                    Data.ApplyPriority(source.data.Priority, level);
                }

                /// <summary>
                /// Hides the inherited Data property; the cast holds because the constructor always
                /// stores a FuzzyNumberBuilder.
                /// </summary>
                public new Data.FuzzyNumberBuilder Data
                {
                    get { return (Data.FuzzyNumberBuilder)data; }
                }

                /// <summary>
                /// Overwrites the flag and the data whatever their current levels, as the data
                /// builder's Set does.
                /// </summary>
                public void Set(SingleFuzzyValue source, int level)
                {
                    inverted = source.inverted;
                    invertedLevel = level;
                    Data.Set(source.data, level);
                }

                public void Reset()
                {
                    Set(seed, 0);
                }

                /// <summary>
                /// On a pool hit, this returns the pooled value and raises its count without
                /// building a Data. On a miss, the Data comes from Data.Create, which may intern it
                /// in the data builder's own pool.
                /// </summary>
                public SingleFuzzyValue Create()
                {
                    Data.Normalize();

                    SingleFuzzyValue result;

                    if (set != null)
                    {
                        int hash = set.GetHashCode(this);
                        int idx = set.FindIndex(this, hash);
                        if (idx != -1)
                        {
                            ref CountedMap<SingleFuzzyValue, int>.CountedEntry entry = ref set.entries[idx];
                            entry.value++;
                            result = set.entries[idx].key;
                        }
                        else
                        {
                            result = new SingleFuzzyValue(Data.Create(), inverted);
                            set.Insert(hash, result, 1);
                        }
                    }
                    else
                        result = new SingleFuzzyValue(Data.Create(), inverted);

                    // Runs on every path and also resets the data builder, because Set passes the
                    // seed's data on to it.
                    Reset();

                    return result;
                }
            }
        }

        /// <summary>
        /// Four Data slots, selected by the two flags. Several slots may hold one shared instance,
        /// and the methods compare slots by reference so that a single Merge result can be stored
        /// in all of them.
        /// </summary>
        internal class Group : FuzzyValue
        {
            internal Data TrueTrue;
            internal Data TrueFalse;
            internal Data FalseTrue;
            internal Data FalseFalse;

            /// <summary>
            /// Copies slot references only; the Data instances stay shared with the source.
            /// </summary>
            public Group(Group source)
            {
                Set(source);
            }

            /// <summary>
            /// With every slot set to ZeroNumber the group is empty, and because TrueTrue is
            /// ZeroNumber it also reports itself as inverted.
            /// </summary>
            public Group()
                : this(ZeroNumber)
            {
            }

            public Group(Data data)
            {
                this.TrueTrue = data;
                this.TrueFalse = data;
                this.FalseTrue = data;
                this.FalseFalse = data;
            }

            internal void Clear()
            {
                FalseFalse = ZeroNumber;
                FalseTrue = ZeroNumber;
                TrueFalse = ZeroNumber;
                TrueTrue = ZeroNumber;
            }

            /// <summary>
            /// Merges one value into the slots. An inverted value only affects the slots whose
            /// second flag is false. A value that is not inverted sets both slots of each
            /// first-flag row to the merge with that row's (x, false) slot.
            /// </summary>
            internal void UnionWith(Data data, bool inverted)
            {
                if (inverted)
                {
                    // A TrueTrue of ZeroNumber means the group is inverted or empty, and only
                    // FalseFalse takes the value.
                    if (TrueTrue == ZeroNumber)
                    {
                        FalseFalse = Data.Merge(FalseFalse, data);
                        return;
                    }
                    // A shared slot is merged once and stored in both places, so it stays shared.
                    if (FalseFalse == TrueFalse)
                    {
                        FalseFalse = TrueFalse = Data.Merge(data, TrueFalse);
                        return;
                    }
                    FalseFalse = Data.Merge(data, FalseFalse);
                    TrueFalse = Data.Merge(data, TrueFalse);
                }
                else
                {
                    if (TrueFalse == FalseFalse)
                    {
                        // Example: in an empty group, TrueFalse and FalseFalse are the same
                        // ZeroNumber, so this stores Merge(d, ZeroNumber) = d, and the two lines
                        // below fill all four slots with d.
                        TrueTrue = FalseTrue = Data.Merge(data, TrueFalse);
                    }
                    else
                    {
                        TrueTrue = Data.Merge(data, TrueFalse);
                        FalseTrue = Data.Merge(data, FalseFalse);
                    }
                    FalseFalse = FalseTrue;
                    TrueFalse = TrueTrue;
                }
            }

            /// <summary>
            /// The column counterpart of UnionWith. An inverted value merges only into the slots
            /// whose first flag is false. A value that is not inverted sets both slots of each
            /// second-flag column to the merge with that column's (false, x) slot.
            /// </summary>
            internal void IntersectWith(Data data, bool inverted)
            {
                if (inverted)
                {
                    if (FalseFalse == FalseTrue)
                    {
                        FalseFalse = FalseTrue = Data.Merge(data, FalseTrue);
                        return;
                    }
                    FalseFalse = Data.Merge(data, FalseFalse);
                    FalseTrue = Data.Merge(data, FalseTrue);
                }
                else
                {
                    if (FalseTrue == FalseFalse)
                    {
                        TrueTrue = TrueFalse = Data.Merge(data, FalseFalse);
                    }
                    else
                    {
                        TrueTrue = Data.Merge(data, FalseTrue);
                        TrueFalse = Data.Merge(data, FalseFalse);
                    }
                    FalseFalse = TrueFalse;
                    FalseTrue = TrueTrue;
                }
            }

            internal void Set(Group other)
            {
                TrueTrue = other.TrueTrue;
                TrueFalse = other.TrueFalse;
                FalseTrue = other.FalseTrue;
                FalseFalse = other.FalseFalse;
            }

            /// <summary>
            /// The copy shares Data instances with this group, but later slot assignments on one
            /// group do not affect the other.
            /// </summary>
            public override FuzzyValue Clone()
            {
                return new Group(this);
            }

            public override bool IsEmpty
            {
                // Only FalseFalse is checked, because every merge path that fills the group writes
                // that slot.
                get { return FalseFalse == ZeroNumber; }
            }

            /// <summary>
            /// Does nothing when other is null or empty, and copies other's slots when this group
            /// is empty. In the remaining cases each pair of slots merges the matching slots, and
            /// the shortcuts below keep shared slots shared.
            /// </summary>
            internal void IntersectWith(Group other)
            {
                if (other == null)
                    return;
                if (other.IsEmpty)
                    return;

                if (IsEmpty)
                {
                    Set(other);
                    return;
                }

                // An inverted other contributes only its FalseFalse value.
                if (other.IsInverted)
                {
                    IntersectWith(other.FalseFalse, true);
                    return;
                }

                // This group is inverted: other's slots with second flag true are taken over, and
                // the slots with second flag false merge other's values into the current
                // FalseFalse.
                if (IsInverted)
                {
                    TrueTrue = other.TrueTrue;
                    FalseTrue = other.FalseTrue;
                    if (other.TrueFalse == other.FalseFalse)
                    {
                        TrueFalse = FalseFalse = Data.Merge(other.FalseFalse, FalseFalse);
                        return;
                    }
                    TrueFalse = Data.Merge(other.TrueFalse, FalseFalse);
                    FalseFalse = Data.Merge(other.FalseFalse, FalseFalse);
                    return;
                }

                if (FalseTrue == FalseFalse)
                {
                    if (other.TrueFalse == other.FalseFalse)
                    {
                        FalseFalse = FalseTrue = TrueFalse = TrueTrue = Data.Merge(other.FalseFalse, FalseFalse);
                        return;
                    }
                    TrueFalse = TrueTrue = Data.Merge(other.TrueFalse, FalseFalse);
                    FalseFalse = FalseTrue = Data.Merge(other.FalseFalse, FalseFalse);
                    return;
                }

                if (other.TrueFalse == other.FalseFalse)
                {
                    TrueFalse = FalseFalse = Data.Merge(other.FalseFalse, FalseFalse);
                    TrueTrue = FalseTrue = Data.Merge(other.FalseFalse, FalseTrue);
                    return;
                }

                TrueTrue = Data.Merge(other.TrueFalse, FalseTrue);
                TrueFalse = Data.Merge(other.TrueFalse, FalseFalse);
                FalseTrue = Data.Merge(other.FalseFalse, FalseTrue);
                FalseFalse = Data.Merge(other.FalseFalse, FalseFalse);
            }

            /// <summary>
            /// Empty is skipped, a single value goes to the Data overload with its flag, and
            /// anything else is cast to Group.
            /// </summary>
            internal void IntersectWith(FuzzyValue value)
            {
                if (ReferenceEquals(value, Empty))
                    return;
                SingleFuzzyValue single = value as SingleFuzzyValue;
                if (single != null)
                {
                    IntersectWith(single.Data, single.IsInverted);
                    return;
                }
                IntersectWith((Group)value);
            }

            /// <summary>
            /// A null value passes the cast unchanged, and UnionWith(Group) then returns without
            /// effect.
            /// </summary>
            internal void UnionWith(FuzzyValue value)
            {
                if (ReferenceEquals(value, Empty))
                    return;
                SingleFuzzyValue single = value as SingleFuzzyValue;
                if (single != null)
                {
                    UnionWith(single.Data, single.IsInverted);
                    return;
                }
                UnionWith((Group)value);
            }

            /// <summary>
            /// Mirrors IntersectWith(Group) with rows and columns swapped: merges use other's slots
            /// with first flag false, FalseTrue and FalseFalse.
            /// </summary>
            internal void UnionWith(Group other)
            {
                if (other == null)
                    return;
                if (other.IsEmpty)
                    return;

                if (IsEmpty)
                {
                    Set(other);
                    return;
                }

                // This group is inverted: other's slots with first flag true are taken over, and
                // the slots with first flag false merge other's values into the current
                // FalseFalse.
                if (IsInverted)
                {
                    TrueTrue = other.TrueTrue;
                    TrueFalse = other.TrueFalse;
                    if (other.FalseTrue == other.FalseFalse)
                    {
                        FalseTrue = FalseFalse = Data.Merge(FalseFalse, other.FalseFalse);
                        return;
                    }
                    FalseTrue = Data.Merge(FalseFalse, other.FalseTrue);
                    FalseFalse = Data.Merge(FalseFalse, other.FalseFalse);
                    return;
                }

                if (FalseTrue == FalseFalse)
                {
                    if (other.FalseTrue == other.FalseFalse)
                    {
                        FalseFalse = FalseTrue = TrueFalse = TrueTrue = Data.Merge(FalseFalse, other.FalseFalse);
                        return;
                    }
                    FalseTrue = TrueTrue = Data.Merge(FalseFalse, other.FalseTrue);
                    FalseFalse = TrueFalse = Data.Merge(FalseFalse, other.FalseFalse);
                    return;
                }

                if (other.FalseTrue == other.FalseFalse)
                {
                    FalseTrue = FalseFalse = Data.Merge(FalseFalse, other.FalseFalse);
                    TrueTrue = TrueFalse = Data.Merge(TrueFalse, other.FalseFalse);
                    return;
                }

                TrueTrue = Data.Merge(TrueFalse, other.FalseTrue);
                TrueFalse = Data.Merge(TrueFalse, other.FalseFalse);
                FalseTrue = Data.Merge(FalseFalse, other.FalseTrue);
                FalseFalse = Data.Merge(FalseFalse, other.FalseFalse);
            }

            public override Data this[bool first, bool second]
            {
                get
                {
                    if (!first)
                    {
                        if (!second)
                            return FalseFalse;
                        return FalseTrue;
                    }
                    if (!second)
                        return TrueFalse;
                    return TrueTrue;
                }
            }

            public override bool IsInverted
            {
                // Tests by reference, so an all-zero TrueTrue that is a different instance does
                // not count.
                get { return ReferenceEquals(TrueTrue, ZeroNumber); }
            }
        }

        /// <summary>
        /// The highest priority; in Merge, two values that both have it are added together instead
        /// of compared.
        /// </summary>
        public const int ForcePriority = int.MaxValue;
        /// <summary>
        /// The lowest priority, so Merge treats it as neutral. It is shared and recognized by
        /// reference.
        /// </summary>
        public static readonly Data ZeroNumber = new Data(0, 0, 0, int.MinValue);
        /// <summary>
        /// Shared marker for no value; Merge, IntersectWith and UnionWith recognize it by reference
        /// and skip it.
        /// </summary>
        public static readonly FuzzyValue Empty = new SingleFuzzyValue(ZeroNumber, true);

        protected FuzzyValue()
        {
        }

        abstract public bool IsInverted { get; }
        abstract public bool IsEmpty { get; }
        abstract public Data this[bool first, bool second] { get; }

        public static FuzzyValue Create(double min, double mid, double max, int priority, bool inverted)
        {
            return new SingleFuzzyValue(new Data(min, mid, max, priority), inverted);
        }

        /// <summary>
        /// Equal flags give a single value whose inverted flag equals min. Otherwise min clears the
        /// slots whose first flag is true, and max clears those whose second flag is true. Example:
        /// min true and max false leave the data only in FalseFalse and FalseTrue.
        /// </summary>
        public static FuzzyValue Create(Data data, bool min, bool max)
        {
            if (min == max)
                return new SingleFuzzyValue(data, min);
            Group group = new Group(data);
            if (min)
                group.TrueFalse = group.TrueTrue = ZeroNumber;
            if (max)
                group.FalseTrue = group.TrueTrue = ZeroNumber;
            return group;
        }

        public static FuzzyValue Create(double value, int priority, bool inverted)
        {
            return Create(value, value, value, priority, inverted);
        }

        public static FuzzyValue NewGroup()
        {
            return new Group();
        }

        /// <summary>
        /// Starts from an empty group. Null entries are skipped by the dispatch in UnionWith, and
        /// an empty argument list returns an empty group.
        /// </summary>
        public static FuzzyValue Union(params FuzzyValue[] values)
        {
            Group group = new Group();
            foreach (FuzzyValue value in values)
                group.UnionWith(value);
            return group;
        }

        /// <summary>
        /// Picks the slot for the two flags, then interpolates it as Data.GetLength does.
        /// </summary>
        public double GetLength(bool first, bool second, double position)
        {
            return this[first, second].GetLength(position);
        }

        /// <summary>
        /// Returns the other argument when one side is null or Empty. Two single values with the
        /// same flag merge into one single value.
        /// </summary>
        public static FuzzyValue Merge(FuzzyValue first, FuzzyValue second)
        {
            if (first == null || first == Empty)
                return second;
            if (second == null || second == Empty)
                return first;
            SingleFuzzyValue firstSingle = first as SingleFuzzyValue;
            SingleFuzzyValue secondSingle = second as SingleFuzzyValue;
            if (firstSingle != null && secondSingle != null && firstSingle.IsInverted == secondSingle.IsInverted)
                return new SingleFuzzyValue(Data.Merge(firstSingle.Data, secondSingle.Data), firstSingle.IsInverted);
            // Otherwise first seeds a fresh group: a single value without the flag fills all four
            // slots, and a Group is copied. Then second is unioned in.
            Group group = new Group();
            if (firstSingle != null)
                group.IntersectWith(firstSingle.Data, firstSingle.IsInverted);
            else
                group.IntersectWith((Group)first);
            if (secondSingle != null)
                group.UnionWith(secondSingle.Data, secondSingle.IsInverted);
            else
                group.UnionWith((Group)second);
            return group;
        }

        /// <summary>
        /// Single values are returned as the same instance, while Group overrides this to copy its
        /// slots.
        /// </summary>
        public virtual FuzzyValue Clone()
        {
            return this;
        }

        /// <summary>
        /// Makes target match source: null clears it, a missing target gets a copy, and an existing
        /// target has its slots overwritten in place so its identity is kept.
        /// </summary>
        internal static void Set(ref Group target, Group source)
        {
            if (source == null)
            {
                target = null;
                return;
            }
            if (target == null)
            {
                target = new Group(source);
                return;
            }
            target.Set(source);
        }
    }
}
