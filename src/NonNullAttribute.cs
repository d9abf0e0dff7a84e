namespace Dalronia
{
    using System;

    /// <summary>
    /// Marks a parameter that must not be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class NonNullAttribute : Attribute
    {
    }
}
