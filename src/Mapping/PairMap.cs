namespace Dalronia.Mapping {
    internal class PairMap {
        /// <summary>
        /// Translates both ids of each key through newIds, dropping any pair with an id mapped to
        /// -1; e.g. key 0x00030005 with newIds[3]=1 and newIds[5]=2 becomes 0x00010002.
        /// </summary>
        public void Remap(System.Collections.Generic.List<int> newIds) {
            int first, second;
            System.Collections.Generic.SortedList<int, int> newPairs = new System.Collections.Generic.SortedList<int, int>();
            Dalronia.Collections.IndexedSet<int> newIndex = new Dalronia.Collections.IndexedSet<int>();
            foreach (System.Collections.Generic.KeyValuePair<int, int> entry in pairs) {
                first = newIds[entry.Key >> 16];
                second = newIds[entry.Key & 65535];
                if (first != -1 && second != -1) {
                    // Two old pairs that map to the same new key make SortedList.Add throw.
                    newPairs.Add(first << 16 | second, entry.Value);
                    newIndex.Set(first << 16 | second, entry.Value);
                }
            }
            // Both collections are replaced only after the loop, so a throw leaves the old ones in
            // place.
            pairs = newPairs;
            index = newIndex;
        }
        public void Add(int key, int value) {
            // An existing key keeps its first value, and later adds of that key are ignored.
            if (!index.ContainsKey(key)) {
                pairs.Add(key, value);
                index.Set(key, value);
            }
        }
        public int GetValue(int key) {
            int value;
            if (index.TryGetValue(key, out value)) {
                return value;
            }
            // A missing key returns 0, the same as a stored 0.
            return 0;
        }
        public System.Collections.Generic.SortedList<int, int> GetPairs() {
            return pairs;
        }
        public int Count {
            get {
                return pairs.Count;
            }
        }
        /// <summary>
        /// Each key holds the first id in its high 16 bits and the second in its low 16, and Add
        /// and Remap update this list and the index together.
        /// </summary>
        private System.Collections.Generic.SortedList<int, int> pairs = new System.Collections.Generic.SortedList<int, int>();
        private Dalronia.Collections.IndexedSet<int> index = new Dalronia.Collections.IndexedSet<int>();
    }
}
