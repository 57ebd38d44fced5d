using System;
using System.Windows.Forms;


using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysFrame
{
    /// <summary>
    /// An owner-drawn treeview. Nodes are custom drawn while the control is disabled.
    /// </summary>
    public class TreeViewEx : TreeView
    {
        public const int NOIMAGE = -1;
        public TreeViewEx()
        {
            // OwnerDrawAll routes every node through OnDrawNode, including lines, plus/minus boxes
            // and images, not only the text.
            DrawMode = TreeViewDrawMode.OwnerDrawAll;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle tmpForClipRect = e.ClipRectangle;
            // Painting goes into an off-screen bitmap the size of the clip rectangle, shifted so that
            // the clip rectangle's corner is its origin, and is then copied to that position on screen.
            Bitmap buffer = new Bitmap(e.ClipRectangle.Width, e.ClipRectangle.Height);
            Graphics gTreeView = Graphics.FromImage(buffer);
            gTreeView.TranslateTransform(-e.ClipRectangle.X, -e.ClipRectangle.Y);
            PaintEventArgs e1 = new PaintEventArgs(gTreeView, e.ClipRectangle);


            base.OnPaint(e1);

            e.Graphics.DrawImage(buffer, e.ClipRectangle.X, e.ClipRectangle.Y);
            gTreeView.Dispose();
            buffer.Dispose();
        }


        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
        }


        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Mono paints a default-drawn node as a white box, so there every node is drawn here.
            if (!Enabled || Type.GetType("Mono.Runtime") != null)
            {
                // Nodes whose bounds have zero width or height are not drawn.
                if (e.Node.Bounds.Width == 0 || e.Node.Bounds.Height == 0)
                    return;

                // Each row is drawn into its own bitmap in row-local coordinates, with (0,0) at
                // the top-left of e.Bounds. The finished bitmap is copied into place at the end of
                // this branch.
                Bitmap buffer = new Bitmap(e.Bounds.Width, e.Bounds.Height);
                Graphics gTreeNode = Graphics.FromImage(buffer);

                Graphics g = e.Graphics;
                TreeView tv = this;

                int import_Dis;
                if (e.Node.IsVisible == false)
                {
                    gTreeNode.Dispose();
                    buffer.Dispose();
                    return;
                }
                // With Indent 19 this is 29 pixels per level.
                import_Dis = tv.Indent + 10; //每次缩进距离

                int importCount_1, importRow;    //缩进次数,行数
                if (e.Node.TreeView.SelectedNode != null)
                {
                    int importCount_2 = e.Node.TreeView.SelectedNode.Level;
                }

                // Level is zero-based, so a root counts as one indent.
                importCount_1 = e.Node.Level + 1;//e.Node.Level 从0开始
                // Non-root rows sit 3 pixels further left. With Indent 19, level 0 gives 29 and
                // level 2 gives 29*3-3 = 84.
                if (e.Node.Level != 0)
                {
                    importRow = import_Dis * importCount_1 - 3;
                }
                else
                {
                    importRow = import_Dis * importCount_1;
                }
                Font objF = this.Font;
                if (e.Node.NodeFont != null) objF = e.Node.NodeFont;

                int m_left = 0;//图片
                // The text starts after the image slot, so its width is added to the left offset.
                if (tv.ImageList != null) m_left = tv.ImageList.ImageSize.Width;

                // This is the text rectangle. With importRow 29 and 16-pixel images, it starts at
                // x = 44.
                Rectangle new_1 = new Rectangle(-1 + importRow + m_left, 0, e.Bounds.Width - (importRow + m_left), e.Bounds.Height);
                Rectangle new_2 = e.Node.Bounds;
                Rectangle new_3 = e.Bounds;
                // The highlight starts 3 pixels right of the text rectangle. It is 4 pixels wider
                // than the node bounds.
                Rectangle new_his = new Rectangle(importRow + 2 + m_left, 0, new_2.Width + 4, new_2.Height - 1);
                new_2 = new Rectangle(new_his.X, new_his.Y, new_2.Width + 4, new_2.Height); //选中后的方框

                if (IsSelected(e.Node))   //事件函数处理
                {
                    if (Enabled)
                    {
                        using (Brush be = new SolidBrush(Color.FromArgb(49, 106, 197)))           //选中节点后的颜色
                        {
                            gTreeNode.FillRectangle(be, new_his);//选中节点后的颜色
                        }
                        using (Pen pen_1 = new Pen(Color.Black))//设置指定节点外侧是方形,相当于Win7的选中节点后预留一个边界
                        {
                            gTreeNode.DrawRectangle(pen_1, new_his);
                        }
                    }
                    else
                    {
                        gTreeNode.FillRectangle(Brushes.SteelBlue, new_his);
                    }
                }
                else
                {
                    gTreeNode.FillRectangle(Brushes.SteelBlue, new_his);
                }//他的默认背景颜色是SteelBlue色

                //将字体画出,第一个参数:当前节点的图形绘制层;第二个参数:节点文字
                if (Enabled)
                    TextRenderer.DrawText(gTreeNode, e.Node.Text, objF, new_1, Color.White, Color.Transparent, TextFormatFlags.NoClipping | TextFormatFlags.VerticalCenter);
                else
                {
                    // Disabled text is drawn in the node's font a quarter point smaller, in LightGray.
                    using (Font myFont = new Font(objF.FontFamily, objF.Size - (float)0.25))
                        TextRenderer.DrawText(gTreeNode, e.Node.Text, myFont, new_1, Color.LightGray, Color.Transparent, TextFormatFlags.NoClipping | TextFormatFlags.VerticalCenter);
                }   

                int my_radius = 9;
                // This is the plus/minus box. With import_Dis 29, importRow 29 and ItemHeight 16,
                // it is at (6, 3) and measures 12x11.
                var my_4 = new Rectangle(-5 + importRow - (import_Dis >> 1) - (my_radius >> 1), -1 + (tv.ItemHeight >> 1) - (my_radius >> 1), my_radius + 3, my_radius + 2);//样式有+ 或者- ,矩形

                // Parents get a connector stub, a box, and a horizontal bar. Collapsed parents add
                // a vertical bar, turning the minus into a plus.
                if (e.Node.Nodes.Count > 0)//如果有子节点
                {
                    // The outline is one pixel taller than the filled area.
                    Rectangle my_33 = new Rectangle(my_4.X, my_4.Y, my_4.Width, my_4.Height + 1);
                    if (e.Node.IsExpanded)
                    {
                        // The horizontal connector runs from half an indent to a full indent. The
                        // vertical one runs from the row top to the middle.
                        Point my_666 = new Point(-3 + (import_Dis >> 1), 1 + (e.Bounds.Height >> 1));
                        Point my_777 = new Point(-3 + import_Dis, 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, my_666, my_777);

                        my_666 = new Point(-3 + (import_Dis >> 1), 0);
                        my_777 = new Point(-3 + (import_Dis >> 1), 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, my_666, my_777);

                        gTreeNode.FillRectangle(Brushes.SteelBlue, my_4);
                        gTreeNode.DrawRectangle(Pens.LightGray, my_33);
                        using (Brush myB = new SolidBrush(Color.LightGray))
                        {
                            gTreeNode.FillRectangle(myB, my_4.Left + 2, 1 + (e.Bounds.Height >> 1), my_radius, 1);
                        }
                    }
                    else
                    {
                        Point second_1 = new Point(-3 + (import_Dis >> 1), 1 + (e.Bounds.Height >> 1));
                        Point second_2 = new Point(-3 + import_Dis, 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, second_1, second_2);//~+

                        second_1 = new Point(-3 + (import_Dis >> 1), 0);
                        second_2 = new Point(-3 + (import_Dis >> 1), 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, second_1, second_2);//~-
                        
                        gTreeNode.FillRectangle(Brushes.SteelBlue, my_4);
                        gTreeNode.DrawRectangle(Pens.LightGray, my_33);

                        using (Brush myB = new SolidBrush(Color.LightGray))
                        {
                            gTreeNode.FillRectangle(myB, my_4.Left + 2, 1 + (e.Bounds.Height >> 1), my_radius, 1);
                            gTreeNode.FillRectangle(myB, (import_Dis >> 1) - 3, (e.Bounds.Height >> 1) - 3, 1, my_radius);
                        }
                    }
                }
                else    //如果没有子节点绘制
                {
                    Point fourth_1, fourth_2, fourth_3, fourth_4;
                    // Leaf connectors vary by position. The first root runs from the middle down.
                    // The last root runs from the top to the middle. A last non-root child stops
                    // at the middle. Other rows run the full height.
                    if (e.Node.Index == 0 && e.Node.Level == 0)//最上面的一个节点
                    {
                        fourth_1 = new Point(-3 + (import_Dis >> 1), -1 + (e.Bounds.Height >> 1));
                        fourth_3 = new Point(-3 + import_Dis, -1 + (e.Bounds.Height >> 1));
                        fourth_2 = new Point(-3 + (import_Dis >> 1), -1 + (e.Bounds.Height >> 1));
                        fourth_4 = new Point(-3 + (import_Dis >> 1), -1 + e.Bounds.Height);
                    }
                    else if (e.Node.Index == Nodes.Count - 1 && e.Node.Level == 0)//最下面的一个根节点
                    {
                        fourth_1 = new Point(-3 + (import_Dis >> 1), -1 + (e.Bounds.Height >> 1));
                        fourth_3 = new Point(-3 + import_Dis, 1 + (e.Bounds.Height >> 1));
                        fourth_2 = new Point(-3 + (import_Dis >> 1), 0);
                        fourth_4 = new Point(-3 + (import_Dis >> 1), 1 + (e.Bounds.Height >> 1));
                    }
                    else if (e.Node.Level != 0 && e.Node.Index == 0 && e.Node.NextNode != null)//这是非根节点但是第一个节点
                    {
                        // Non-root first children shift right by half the image width per level.
                        fourth_1 = new Point(-3 + import_Dis + (m_left >> 1) * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        fourth_3 = new Point(1 + import_Dis + m_left * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        fourth_2 = new Point(-3 + import_Dis + (m_left >> 1) * e.Node.Level, 0);
                        fourth_4 = new Point(-3 + import_Dis + (m_left >> 1) * e.Node.Level, 1 + e.Bounds.Height);
                    }
                    else if (e.Node.Level != 0 && e.Node.NextNode == null)
                    {
                        fourth_1 = new Point(-3 + import_Dis + (m_left >> 1) * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        fourth_3 = new Point(1 + import_Dis + m_left * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        fourth_2 = new Point(-3 + import_Dis + (m_left >> 1) * e.Node.Level, 0);
                        fourth_4 = new Point(-3 + import_Dis + (m_left >> 1) * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                    }
                    else
                    {
                        fourth_1 = new Point(-3 + (import_Dis >> 1), 1 + (e.Bounds.Height >> 1));
                        fourth_3 = new Point(-3 + import_Dis, 1 + (e.Bounds.Height >> 1));
                        fourth_2 = new Point(-3 + (import_Dis >> 1), 0);
                        fourth_4 = new Point(-3 + (import_Dis >> 1), 1 + e.Bounds.Height);
                    }
                    gTreeNode.DrawLine(Pens.LightGray, fourth_1, fourth_3);//横线
                    gTreeNode.DrawLine(Pens.LightGray, fourth_2, fourth_4);//竖线
                }
                if (tv.ImageList != null)
                {
                    Image img = null;
                    int imgIndex = tv.ImageIndex;
                    // A node's own ImageIndex overrides the tree's default unless it is NOIMAGE.
                    if (e.Node.ImageIndex != NOIMAGE) imgIndex = e.Node.ImageIndex;

                    if ((tv.ImageList != null) && (tv.ImageList.Images.Count != 0)) //有图片显示
                    {
                        // A negative index blanks the image slot with BackColor instead of drawing
                        // an image.
                        if (imgIndex < 0)//图片的索引小于0
                        {
                            img = null;
                            Rectangle my_5 = new Rectangle(importRow, (e.Bounds.Height >> 1) - (ImageList.ImageSize.Height >> 1), ImageList.ImageSize.Width, ImageList.ImageSize.Height);
                            using (Brush myB = new SolidBrush(this.BackColor))
                            {
                                gTreeNode.FillRectangle(myB, my_5);
                            }
                        }
                        else//图片的索引大于等于0
                        {
                            img = tv.ImageList.Images[imgIndex];
                            // The image is centred vertically. A 16-pixel image in a 16-pixel row
                            // goes at y = 0.
                            gTreeNode.DrawImageUnscaled(img, importRow - 3, (e.Bounds.Height >> 1) - (img.Height >> 1));//绘制图片
                        }
                    }
                }
                g.DrawImage(buffer, e.Bounds.X, e.Bounds.Y);
                gTreeNode.Dispose();
                buffer.Dispose();
            }
            else
            {
                // When enabled, the system draws the node.
                e.DrawDefault = true;
            }
        }//自定义的节点样式

        private static int SelectionDepth(TreeView tv)
        {
            return tv.SelectedNode.Index;
        }

        /// <summary>
        /// This follows the last child of each expanded node down from the selection. It is true
        /// only for the bottom-most visible row under the selection. With no selection it returns
        /// false.
        /// </summary>
        private static bool IsLastChildOfSelection(TreeNode node)
        {
            var check = node.TreeView.SelectedNode;
            while (check != null && check.LastNode != null && check.IsExpanded)
            {
                check = check.LastNode;
            }
            if (check == node)
                return true;
            return false;
        }
        /// <summary>
        /// This walks up the ancestors. It is true if any ancestor is selected, and roots always
        /// give false.
        /// </summary>
        private static bool IsChildOfSelection(TreeNode node)
        {
            if (node.Parent == null) return false;
            if (node.Parent.IsSelected) return true;
            return IsChildOfSelection(node.Parent);
        }
        private static bool IsSelected(TreeNode node)
        {
            if (node.IsSelected)
                return true;
            return false;
        }
        /// <summary>
        /// This recurses through expanded last children. The result spans the control width, from
        /// this node's top to the bottom of its last visible descendant. A collapsed node or a leaf
        /// gives just its own row.
        /// </summary>
        private static Rectangle GetAllBounds(TreeNode treeNode)
        {
            if (!treeNode.IsExpanded || treeNode.LastNode == null)
                return new Rectangle(0, treeNode.Bounds.Top, treeNode.TreeView.Width,
                                     treeNode.Bounds.Height);
            var recBounds = GetAllBounds(treeNode.LastNode);
            var height = recBounds.Bottom - treeNode.Bounds.Top;
            var recTreeNode = new Rectangle(0, treeNode.Bounds.Top, treeNode.TreeView.Width, height);
            return recTreeNode;
        }
    }
}
