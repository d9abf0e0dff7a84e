namespace Dalronia
{
    /// <summary>
    /// Kinds of informational log messages; each has an XML name in LogMessage.
    /// </summary>
    internal enum MessageKind
    {
        Unknown
    }

    /// <summary>
    /// Kinds of log warnings; each has an XML name in LogWarning.
    /// </summary>
    internal enum WarningKind
    {
        Unknown,
        CssAttribute,
        FoAttribute,
        ImageNotFound
    }
}
