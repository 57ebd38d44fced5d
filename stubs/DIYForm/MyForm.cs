// Stand-in for DIYForm.MyForm of the maker's DIYForm library: the frame's borderless base form,
// which paints its own 28-pixel caption (icon, title, minimize / maximize / close) and is moved
// by dragging the caption.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DIYForm
{
    public class MyForm : Form
    {
        private const int CaptionHeight = 28;
        private const int ButtonWidth = 28;
        private Point dragStart;
        private bool dragging;

        public MyForm()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        private Rectangle ButtonRectangle(int indexFromRight)
        {
            return new Rectangle(ClientSize.Width - ButtonWidth * (indexFromRight + 1) - 4, 2, ButtonWidth, CaptionHeight - 6);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(new Rectangle(0, 0, ClientSize.Width, CaptionHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, ClientSize.Width, CaptionHeight);
            int left = 6;
            if (Icon != null)
            {
                g.DrawIcon(Icon, new Rectangle(left, 4, 20, 20));
                left += 24;
            }
            TextRenderer.DrawText(g, Text, Font, new Rectangle(left, 0, ClientSize.Width - left - ButtonWidth * 3, CaptionHeight), SystemColors.ActiveCaptionText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            string[] glyphs = { "×", WindowState == FormWindowState.Maximized ? "❐" : "□", "_" };
            for (int i = 0; i < glyphs.Length; i++)
                TextRenderer.DrawText(g, glyphs[i], Font, ButtonRectangle(i), SystemColors.ActiveCaptionText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && e.Y < CaptionHeight && e.X < ButtonRectangle(2).Left && WindowState == FormWindowState.Normal)
            {
                dragging = true;
                dragStart = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
                Location = new Point(Location.X + e.X - dragStart.X, Location.Y + e.Y - dragStart.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            if (e.Button != MouseButtons.Left)
                return;
            if (ButtonRectangle(0).Contains(e.Location))
                Close();
            else if (ButtonRectangle(1).Contains(e.Location))
                WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            else if (ButtonRectangle(2).Contains(e.Location))
                WindowState = FormWindowState.Minimized;
        }
    }
}
