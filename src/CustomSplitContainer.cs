/*
 * A SplitContainer subclass whose OnPaint and OnPaintBackground overrides are empty, so neither
 * calls base painting.
 */
using System.Windows.Forms;

namespace SysFrame
{
   internal class CustomSplitContainer:SplitContainer
    {
        public CustomSplitContainer()
        {
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
        }
        protected override void OnPaintBackground(PaintEventArgs pe)
        {
        }
    }
}
