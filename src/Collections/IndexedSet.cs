namespace Dalronia.Collections
{
    /// <summary>
    /// A map from integer keys to values.
    /// </summary>
    internal class IndexedSet<T> : CountedMap<int, T>
    {
        /// <summary>
        /// Stores the value under the key, replacing the one stored before.
        /// </summary>
        public void Set(int key, T value)
        {
            int hash = this.GetHashCode(key);
            int index = this.FindIndex(key, hash);
            if (index != -1)
            {
                this.entries[index].value = value;
            }
            else
            {
                this.Insert(hash, key, value);
            }
        }
    }
}
