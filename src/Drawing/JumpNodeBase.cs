namespace Dalronia.Drawing
{
    /// <summary>
    /// Base of link nodes: what a jump does when followed.
    /// </summary>
    internal abstract class JumpNodeBase
    {
    }
}
