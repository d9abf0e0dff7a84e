namespace Dalronia.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// A growable list of values.
    /// </summary>
    internal class ValueList<T> : List<T>
    {
    }
}
