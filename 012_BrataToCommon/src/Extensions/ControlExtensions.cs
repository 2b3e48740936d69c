using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Common.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Focusing the parent and then the control moves focus off the control and back. Parent
        /// must not be null.
        /// </summary>
        public static void Validate(this Control control)
        {
            control.Parent.Focus();
            control.Focus();
        }

        /// <summary>
        /// Gets all controls on a control recursively. Does not get parent controls.
        /// </summary>
        public static IEnumerable<Control> GetAllControls(this Control control)
        {
            // The result is lazy, so children are read only when the sequence is enumerated.
            var controls = control.Controls.Cast<Control>();
            // Every child's descendants come first, then the direct children. A control with no
            // children yields an empty sequence.
            return controls.SelectMany(c => c.GetAllControls()).Concat(controls);
        }
    }
}
