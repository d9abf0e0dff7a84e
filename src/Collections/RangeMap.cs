using System;
using System.Collections.Generic;

namespace Dalronia.Collections
{
    // represent range-indexer data structure: key - range(int[2]), value - object
    // added ranges must no intersect
    internal class RangeMap<T>
    {
        // initializes a new instance of the RangeMap with one range from the start value up to the maximum, mapped to value
        public RangeMap(int start, T value) : this(start, int.MaxValue)
        {
            // The range length is int.MaxValue - 1 - start, so it never reaches the int.MaxValue
            // limit; with start 0 it covers indexes 0 through int.MaxValue - 2.
            AddRange(int.MaxValue - 1 - start, value);
        }
        internal Set<T> Values = new Set<T>();

        // initializes a new instance of the RangeMap
        public RangeMap(int start, int end)
        {
            NextStart = start;
            Limit = end;
            Ranges = new List<Range>();
        }

        // gets an object specified by index range
        public T this [int index, bool useLast] {
            get
            {
                lastLookupMissed = false;
                // Ranges are appended in ascending, non-overlapping order, which keeps the list
                // sorted for the binary search; Range.CompareTo returns 0 when the index falls
                // inside a range.
                int position = EqualityHelper.BinarySearch<Range, int>(Ranges, index);

                if (position != -1)
                {
                    return Ranges[position].value;
                }
                else
                {
                    lastLookupMissed = true;
                    if (!useLast)
                        return default (T);
                    // With useLast and no match, the last range's value is returned; this throws
                    // if no range has been added yet.
                    return Ranges[Ranges.Count - 1].value;
                }
            }
        }

        public int GetRangeLength(int index, bool useLast) {
            int position = EqualityHelper.BinarySearch<Range, int>(Ranges, index);
			
            if (position != -1){
                return Ranges[position].Length;
            } else {
                if (!useLast)
                    return 0;
                // Same fallback as the indexer: the last range's length, which needs at least one
                // range to exist.
                return Ranges[Ranges.Count - 1].Length;
            }
        }

        // specifies if the last lookup found no range for the index
        public bool LastLookupMissed { get { return lastLookupMissed; } }

        // adds new range with value; new start value = start + length;
        // returns false if start + length > limit or start is negative
        public bool AddRange(int length, T value)
        {
            lastLookupMissed = false;
            // This check rejects a range that would run past Limit or start at a negative
            // position; a rejected call changes nothing.
            if (NextStart + length > Limit || NextStart < 0)
            {
                return false;
            }
            Ranges.Add(new Range { Start = NextStart, Length = length, value = value });
            Values.Add(value);
            // The next range begins right where this one ends, so ranges stay contiguous, e.g.
            // start 10 with length 5 covers 10 to 14 and the next one starts at 15.
            NextStart += length;
            return true;
        }

        internal int NextStart, Limit;
        internal List<Range> Ranges;
        bool lastLookupMissed;

        internal struct Range : IComparable<int>
        {
            public int Start, Length;
            public T value;
            // return 1 if object position > key; -1 if < key; 0 if position == key
            public int CompareTo(int key) {
                if (key < Start) return 1;
                // The end is exclusive: Start 10 with Length 5 matches keys 10 to 14, and a
                // zero-length range never matches.
                if (key >= Start + Length) return -1;
                return 0;
            }
        };
    }
}
