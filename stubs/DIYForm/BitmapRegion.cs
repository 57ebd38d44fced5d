// Stand-in for DIYForm.BitmapRegion of the maker's DIYForm library: gives a control a bitmap as
// its background and size, and a region made of the bitmap's opaque pixels.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DIYForm
{
    public class BitmapRegion
    {
        public static void CreateControlRegion(Control control, Bitmap bitmap)
        {
            if (control == null || bitmap == null)
                return;
            control.BackgroundImage = bitmap;
            control.BackgroundImageLayout = ImageLayout.None;
            if (control is Form)
                ((Form)control).ClientSize = bitmap.Size;
            else
                control.Size = bitmap.Size;
            control.Region = new Region(CalculateOpaquePath(bitmap));
        }

        private static GraphicsPath CalculateOpaquePath(Bitmap bitmap)
        {
            GraphicsPath path = new GraphicsPath();
            for (int y = 0; y < bitmap.Height; y++)
            {
                int start = -1;
                for (int x = 0; x <= bitmap.Width; x++)
                {
                    bool opaque = x < bitmap.Width && bitmap.GetPixel(x, y).A > 0;
                    if (opaque && start < 0)
                        start = x;
                    else if (!opaque && start >= 0)
                    {
                        path.AddRectangle(new Rectangle(start, y, x - start, 1));
                        start = -1;
                    }
                }
            }
            return path;
        }
    }
}
