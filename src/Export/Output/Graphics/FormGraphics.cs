using Dalronia.Export.Svg;
using System;


namespace Dalronia.Export.Output.Graphics
{
    /// <summary>
    /// Accessors throw ObjectDisposedException once n0012 is set.
    /// </summary>
    internal class FormGraphics : DisposableGraphics
    {
        internal FormGraphics(FormModel form, BoundingBox position)
        {
            this.form = form;
            EqualityHelper.n1BA9<StatefulGraphics>(form.n0597);
            this.position = position;
        }

        public FormModel Form
        {
            get
            {
                if (n0012)
                    throw new ObjectDisposedException("GrForm");

                return form;
            }
        }

        public BoundingBox Position
        {
            get
            {
                if (n0012)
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
        /// Clears the form reference only on the first explicit dispose. Position is readonly and
        /// kept.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !n0012)
            {
                if (!object.ReferenceEquals(form, null))
                    form = null;
            }

            base.Dispose(disposing);
        }

        private FormModel form;
        private readonly BoundingBox position;
    }
}
