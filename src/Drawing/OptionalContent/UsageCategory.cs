namespace Dalronia.Drawing.OptionalContent
{
    using System;

    /// <summary>
    /// The usage categories (PDF /Category) an automatic state may consult.
    /// </summary>
    [Flags]
    internal enum UsageCategory
    {
        Export = 1,
        Language = 2,
        Print = 4,
        User = 8,
        View = 16,
        Zoom = 32
    }
}
