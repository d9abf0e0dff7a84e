namespace Dalronia.Collections
{
    /// <summary>
    /// A counted set: each item is stored once with the number of times it was added, so equal
    /// items share the first stored instance.
    /// </summary>
    internal class Set<T> : CountedMap<T, int>
    {
        /// <summary>
        /// Adds the item, or counts it again when an equal one is stored; returns the stored one.
        /// </summary>
        public T Add(T item)
        {
            int hash = this.GetHashCode(item);
            int index = this.FindIndex(item, hash);
            if (index != -1)
            {
                this.entries[index].value++;
                return this.entries[index].key;
            }
            this.Insert(hash, item, 1);
            return item;
        }

        /// <summary>
        /// The stored items (without their counts), in the order they were first added.
        /// </summary>
        public new System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            foreach (System.Collections.Generic.KeyValuePair<T, int> entry in (CountedMap<T, int>)this)
                yield return entry.Key;
        }
    }
}
