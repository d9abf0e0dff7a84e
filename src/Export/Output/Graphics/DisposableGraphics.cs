namespace Dalronia.Export.Output.Graphics
{
    using System;

    /// <summary>
    /// An element of the drawn tree. Disposing it lets go of what it holds; accessors of the
    /// subclasses then throw.
    /// </summary>
    internal abstract class DisposableGraphics : IDisposable
    {
        protected bool disposed;

        public abstract GraphicsKind Kind { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}
