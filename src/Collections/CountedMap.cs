namespace Dalronia.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A hash map whose entry array is open to callers, so that a found entry can be changed in
    /// place through its index.
    /// </summary>
    internal class CountedMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        internal struct CountedEntry
        {
            public int hash;
            public int next;
            public TKey key;
            public TValue value;
        }

        internal CountedEntry[] entries = new CountedEntry[4];
        private int[] buckets = new int[4];
        private int count;

        public CountedMap()
        {
            for (int i = 0; i < this.buckets.Length; i++)
            {
                this.buckets[i] = -1;
            }
        }

        public int Count
        {
            get { return this.count; }
        }

        public int GetHashCode(TKey key)
        {
            return key == null ? 0 : key.GetHashCode() & 0x7FFFFFFF;
        }

        /// <summary>
        /// The index of the key's entry, or -1.
        /// </summary>
        public int FindIndex(TKey key, int hash)
        {
            for (int i = this.buckets[hash % this.buckets.Length]; i >= 0; i = this.entries[i].next)
            {
                if (this.entries[i].hash == hash && EqualityComparer<TKey>.Default.Equals(this.entries[i].key, key))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool ContainsKey(TKey key)
        {
            return this.FindIndex(key, this.GetHashCode(key)) != -1;
        }

        /// <summary>
        /// Entries come in the order they were added.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < this.count; i++)
            {
                yield return new KeyValuePair<TKey, TValue>(this.entries[i].key, this.entries[i].value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Adds an entry for a key that is not in the map yet, with the hash from GetHashCode.
        /// </summary>
        public void Insert(int hash, TKey key, TValue value)
        {
            if (this.count == this.entries.Length)
            {
                Array.Resize(ref this.entries, this.count * 2);
                this.buckets = new int[this.count * 2];
                for (int i = 0; i < this.buckets.Length; i++)
                {
                    this.buckets[i] = -1;
                }
                for (int i = 0; i < this.count; i++)
                {
                    int bucket = this.entries[i].hash % this.buckets.Length;
                    this.entries[i].next = this.buckets[bucket];
                    this.buckets[bucket] = i;
                }
            }

            int index = this.count++;
            int target = hash % this.buckets.Length;
            this.entries[index].hash = hash;
            this.entries[index].key = key;
            this.entries[index].value = value;
            this.entries[index].next = this.buckets[target];
            this.buckets[target] = index;
        }

        public CountedMap(int capacity)
            : this()
        {
            this.entries = new CountedEntry[capacity];
        }

        /// <summary>
        /// Adds an entry for a key that is not in the map yet.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            this.Insert(this.GetHashCode(key), key, value);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = this.FindIndex(key, this.GetHashCode(key));
            value = index == -1 ? default(TValue) : this.entries[index].value;
            return index != -1;
        }

        /// <summary>
        /// Replaces the value of the key, or adds the key when it is not in the map.
        /// A missing key reads as the default value.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                this.TryGetValue(key, out value);
                return value;
            }
            set
            {
                int hash = this.GetHashCode(key);
                int index = this.FindIndex(key, hash);
                if (index == -1)
                {
                    this.Insert(hash, key, value);
                }
                else
                {
                    this.entries[index].value = value;
                }
            }
        }
    }
}
