namespace SysFrame.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// 主窗口的强类型资源：树侧栏的图片和透明图标
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SysFrame.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap left
        {
            get { return (Bitmap)ResourceManager.GetObject("left", Culture); }
        }

        internal static Bitmap right
        {
            get { return (Bitmap)ResourceManager.GetObject("right", Culture); }
        }

        internal static Icon Transparent
        {
            get { return (Icon)ResourceManager.GetObject("Transparent", Culture); }
        }
    }
}
