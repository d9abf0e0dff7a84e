/*
 * Holds a form object and its bounding box for graphics output and reports GraphicsKind.Form. Once
 * disposed is set, the Form and Position getters throw ObjectDisposedException, and disposal drops
 * the form reference.
 */
using Dalronia.Export.Svg;
using System;


namespace Dalronia.Export.Output.Graphics
{
    /// <summary>
    /// Accessors throw ObjectDisposedException once disposed is set.
    /// </summary>
    internal class FormGraphics : DisposableGraphics
    {
        /// <summary>
        /// form.Parent is read right after form is stored, so a null form fails at that read,
        /// before position is set.
        /// </summary>
        internal FormGraphics(FormObject form, BoundingBox position)
        {
            this.form = form;
            EqualityHelper.NotNull<StatefulGraphics>(form.Parent);
            this.position = position;
        }

        public FormObject Form
        {
            get
            {
                if (disposed)
                    throw new ObjectDisposedException("GrForm");

                return form;
            }
        }

        public BoundingBox Position
        {
            get
            {
                if (disposed)
                    throw new ObjectDisposedException("GrForm");

                return position;
            }
        }

        public override GraphicsKind Kind
        {
            get
            {
                return GraphicsKind.Form;
            }
        }

        /// <summary>
        /// Clears form only on an explicit dispose while disposed is still false; base.Dispose runs
        /// in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (!object.ReferenceEquals(form, null))
                    form = null;
            }

            base.Dispose(disposing);
        }

        private FormObject form;
        private readonly BoundingBox position;
    }
}
