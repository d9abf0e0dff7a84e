/*
 * Tag names a tag by a position number and a name, and serves as the key type of the dispatcher's
 * tag map. Equality and hashing follow the number when it is nonzero and the name only when it is
 * zero, so Tag(3, "a") equals Tag(3, "b"), while Tag(0, "a") does not equal Tag(3, "a").
 */
namespace Dalronia
{
    using System;

    internal class Tag : IEquatable<Tag>
    {
        private readonly int _position;
        private readonly string _name;

        public Tag(int position, string name) 
        {
            this._position = position;
            this._name = name;
        }

        public int Id
        {
            get { return this._position; }
        }

        public virtual string Name
        {
            get { return this._name; }
        }

        /// <inheritdoc />
        public bool Equals(Tag other)
        {
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }
            // A zero position means the tag is matched by name, so both sides must have zero and
            // equal names.
            if (this._position == 0)
            {
                return (other._position == 0) && this._name.Equals(other._name);
            }
            return this._position == other._position;
        }

        /// <inheritdoc />
        public override bool Equals(Object obj)
        {
            return this.Equals(obj as Tag);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            if (this._position != 0)
            {
                return this._position;
            }
            // A zero position hashes by name, matching the name-based equality above.
            return this._name.GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this._name;
        } 
    }
}
