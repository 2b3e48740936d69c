/*
 * A FlowLayoutPanel with double buffering turned on to reduce flicker when it repaints.
 */
using System.Windows.Forms;

namespace BrataTo.Controls
{
    public class QvsBufferFlowPane:FlowLayoutPanel
    {
        public QvsBufferFlowPane()
        {
            DoubleBuffered = true;
        }
    }
}
