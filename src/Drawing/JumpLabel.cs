namespace Dalronia.Drawing
{
    /// <summary>
    /// Base of link targets: a place in the output that a jump can lead to.
    /// </summary>
    internal abstract class JumpLabel
    {
    }
}
