/*
 * Draws a TreeView whose rows are painted by hand when the control is disabled or running on Mono,
 * and by the standard renderer otherwise. OnPaint sends the whole paint pass into an off-screen
 * bitmap the size of the clip area. OnDrawNode builds each row in its own bitmap before copying it
 * to the row's bounds. A row has a background bar, text, a plus/minus box or leaf connector lines
 * chosen by the node's position, and an optional ImageList picture.
 */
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
            // OwnerDrawAll raises OnDrawNode for every node and leaves the whole row, including
            // lines and plus/minus boxes, to the handler.
            DrawMode = TreeViewDrawMode.OwnerDrawAll;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Painting goes into an off-screen bitmap the size of the clip rectangle, shifted so that
            // the clip rectangle's corner is its origin, and is then copied to that position on screen.
            Bitmap buffer = new Bitmap(e.ClipRectangle.Width, e.ClipRectangle.Height);
            Graphics gTreeView = Graphics.FromImage(buffer);
            // Without this shift, drawing at control coordinates would land outside the bitmap
            // whenever the clip rectangle does not start at (0, 0).
            gTreeView.TranslateTransform(-e.ClipRectangle.X, -e.ClipRectangle.Y);
            PaintEventArgs bufferArgs = new PaintEventArgs(gTreeView, e.ClipRectangle);


            // The base call raises Paint with the buffer-backed arguments, so any Paint handler
            // draws into the bitmap rather than onto the screen.
            base.OnPaint(bufferArgs);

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
                // A node whose own Bounds are empty draws nothing at all.
                if (e.Node.Bounds.Width == 0 || e.Node.Bounds.Height == 0)
                    return;

                // Everything below draws in row-local coordinates: (0, 0) is the top-left of
                // e.Bounds, and the finished bitmap is placed at e.Bounds at the end.
                Bitmap buffer = new Bitmap(e.Bounds.Width, e.Bounds.Height);
                Graphics gTreeNode = Graphics.FromImage(buffer);

                int indentWidth;
                if (e.Node.IsVisible == false)
                {
                    gTreeNode.Dispose();
                    buffer.Dispose();
                    return;
                }
                indentWidth = Indent + 10; //每次缩进距离

                int indentCount, nodeIndent;    //缩进次数,缩进距离
                indentCount = e.Node.Level + 1;//e.Node.Level 从0开始
                // Nested levels are pulled 3 pixels left: with indentWidth 29, level 0 gives 29,
                // level 1 gives 29*2-3 = 55 and level 2 gives 84.
                if (e.Node.Level != 0)
                {
                    nodeIndent = indentWidth * indentCount - 3;
                }
                else
                {
                    nodeIndent = indentWidth * indentCount;
                }
                Font nodeFont = this.Font;
                if (e.Node.NodeFont != null) nodeFont = e.Node.NodeFont;

                int imageWidth = 0;//图片
                if (ImageList != null) imageWidth = ImageList.ImageSize.Width;

                // This is the text rectangle. With nodeIndent 29 and 16-pixel images, it starts at
                // x = 44.
                Rectangle textRect = new Rectangle(-1 + nodeIndent + imageWidth, 0, e.Bounds.Width - (nodeIndent + imageWidth), e.Bounds.Height);
                Rectangle nodeBounds = e.Node.Bounds;
                // The bar starts 3 pixels right of the text rectangle and takes the node Bounds'
                // size, 4 wider and 1 shorter; at nodeIndent 29 with 16-pixel images it starts at
                // x = 47.
                Rectangle highlightRect = new Rectangle(nodeIndent + 2 + imageWidth, 0, nodeBounds.Width + 4, nodeBounds.Height - 1);

                if (IsSelected(e.Node))   //事件函数处理
                {
                    // Enabled can only be true here when running on Mono, since otherwise this
                    // branch is reached only for a disabled control.
                    if (Enabled)
                    {
                        using (Brush selectedBrush = new SolidBrush(Color.FromArgb(49, 106, 197)))           //选中节点后的颜色
                        {
                            gTreeNode.FillRectangle(selectedBrush, highlightRect);//选中节点后的颜色
                        }
                        using (Pen borderPen = new Pen(Color.Black))//设置指定节点外侧是方形,相当于Win7的选中节点后预留一个边界
                        {
                            gTreeNode.DrawRectangle(borderPen, highlightRect);
                        }
                    }
                    else
                    {
                        // A disabled control gets the same SteelBlue bar for selected and
                        // unselected nodes, so selection is not shown while disabled.
                        gTreeNode.FillRectangle(Brushes.SteelBlue, highlightRect);
                    }
                }
                else
                {
                    gTreeNode.FillRectangle(Brushes.SteelBlue, highlightRect);
                }//他的默认背景颜色是SteelBlue色

                //将字体画出,第一个参数:当前节点的图形绘制层;第二个参数:节点文字
                if (Enabled)
                    TextRenderer.DrawText(gTreeNode, e.Node.Text, nodeFont, textRect, Color.White, Color.Transparent, TextFormatFlags.NoClipping | TextFormatFlags.VerticalCenter);
                else
                {
                    // Disabled text is drawn in the node's font a quarter point smaller, in LightGray.
                    using (Font disabledFont = new Font(nodeFont.FontFamily, nodeFont.Size - 0.25f))
                        TextRenderer.DrawText(gTreeNode, e.Node.Text, disabledFont, textRect, Color.LightGray, Color.Transparent, TextFormatFlags.NoClipping | TextFormatFlags.VerticalCenter);
                }   

                int signSize = 9;
                // This is the plus/minus box. With indentWidth 29, nodeIndent 29 and ItemHeight 16,
                // it is at (6, 3) and measures 12x11.
                var signBox = new Rectangle(-5 + nodeIndent - (indentWidth >> 1) - (signSize >> 1), -1 + (ItemHeight >> 1) - (signSize >> 1), signSize + 3, signSize + 2);//样式有+ 或者- ,矩形

                // Both branches draw the same connector lines; their x positions come from
                // indentWidth only, while signBox shifts with nodeIndent.
                if (e.Node.Nodes.Count > 0)//如果有子节点
                {
                    Rectangle signOutline = new Rectangle(signBox.X, signBox.Y, signBox.Width, signBox.Height + 1);
                    if (e.Node.IsExpanded)
                    {
                        // With indentWidth 29 and a 16-pixel row, this horizontal connector runs
                        // from x 11 to 26 at y 9.
                        Point lineStart = new Point(-3 + (indentWidth >> 1), 1 + (e.Bounds.Height >> 1));
                        Point lineEnd = new Point(-3 + indentWidth, 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, lineStart, lineEnd);

                        lineStart = new Point(-3 + (indentWidth >> 1), 0);
                        lineEnd = new Point(-3 + (indentWidth >> 1), 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, lineStart, lineEnd);

                        gTreeNode.FillRectangle(Brushes.SteelBlue, signBox);
                        gTreeNode.DrawRectangle(Pens.LightGray, signOutline);
                        using (Brush lineBrush = new SolidBrush(Color.LightGray))
                        {
                            // The minus stroke is signSize wide, starting 2 pixels into the box: x
                            // 8 to 16 at y 9 in the example.
                            gTreeNode.FillRectangle(lineBrush, signBox.Left + 2, 1 + (e.Bounds.Height >> 1), signSize, 1);
                        }
                    }
                    else
                    {
                        Point lineStart = new Point(-3 + (indentWidth >> 1), 1 + (e.Bounds.Height >> 1));
                        Point lineEnd = new Point(-3 + indentWidth, 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, lineStart, lineEnd);//~+

                        lineStart = new Point(-3 + (indentWidth >> 1), 0);
                        lineEnd = new Point(-3 + (indentWidth >> 1), 1 + (e.Bounds.Height >> 1));
                        gTreeNode.DrawLine(Pens.LightGray, lineStart, lineEnd);//~-
                        
                        gTreeNode.FillRectangle(Brushes.SteelBlue, signBox);
                        gTreeNode.DrawRectangle(Pens.LightGray, signOutline);

                        using (Brush lineBrush = new SolidBrush(Color.LightGray))
                        {
                            gTreeNode.FillRectangle(lineBrush, signBox.Left + 2, 1 + (e.Bounds.Height >> 1), signSize, 1);
                            // This vertical stroke turns the minus into a plus: at x 11 it spans y
                            // 5 to 13 for a 16-pixel row, crossing the horizontal stroke at y 9.
                            gTreeNode.FillRectangle(lineBrush, (indentWidth >> 1) - 3, (e.Bounds.Height >> 1) - 3, 1, signSize);
                        }
                    }
                }
                else    //如果没有子节点绘制
                {
                    // Leaf nodes pick one of five connector shapes from their level, index and
                    // next sibling; the first matching branch wins.
                    Point horizontalStart, verticalStart, horizontalEnd, verticalEnd;
                    if (e.Node.Index == 0 && e.Node.Level == 0)//最上面的一个节点
                    {
                        horizontalStart = new Point(-3 + (indentWidth >> 1), -1 + (e.Bounds.Height >> 1));
                        horizontalEnd = new Point(-3 + indentWidth, -1 + (e.Bounds.Height >> 1));
                        verticalStart = new Point(-3 + (indentWidth >> 1), -1 + (e.Bounds.Height >> 1));
                        verticalEnd = new Point(-3 + (indentWidth >> 1), -1 + e.Bounds.Height);
                    }
                    else if (e.Node.Index == Nodes.Count - 1 && e.Node.Level == 0)//最下面的一个根节点
                    {
                        // Nodes.Count counts root nodes only; the last root's vertical line stops
                        // at the row's middle.
                        horizontalStart = new Point(-3 + (indentWidth >> 1), -1 + (e.Bounds.Height >> 1));
                        horizontalEnd = new Point(-3 + indentWidth, 1 + (e.Bounds.Height >> 1));
                        verticalStart = new Point(-3 + (indentWidth >> 1), 0);
                        verticalEnd = new Point(-3 + (indentWidth >> 1), 1 + (e.Bounds.Height >> 1));
                    }
                    else if (e.Node.Level != 0 && e.Node.Index == 0 && e.Node.NextNode != null)//这是非根节点但是第一个节点
                    {
                        // Below the root, lines shift by half the image width per level: with
                        // indentWidth 29, 16-pixel images and Level 1, the vertical is at x 34 and
                        // the horizontal ends at x 46.
                        horizontalStart = new Point(-3 + indentWidth + (imageWidth >> 1) * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        horizontalEnd = new Point(1 + indentWidth + imageWidth * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        verticalStart = new Point(-3 + indentWidth + (imageWidth >> 1) * e.Node.Level, 0);
                        verticalEnd = new Point(-3 + indentWidth + (imageWidth >> 1) * e.Node.Level, 1 + e.Bounds.Height);
                    }
                    else if (e.Node.Level != 0 && e.Node.NextNode == null)
                    {
                        // A last child uses the same x positions but stops its vertical line at
                        // the row's middle.
                        horizontalStart = new Point(-3 + indentWidth + (imageWidth >> 1) * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        horizontalEnd = new Point(1 + indentWidth + imageWidth * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                        verticalStart = new Point(-3 + indentWidth + (imageWidth >> 1) * e.Node.Level, 0);
                        verticalEnd = new Point(-3 + indentWidth + (imageWidth >> 1) * e.Node.Level, 1 + (e.Bounds.Height >> 1));
                    }
                    else
                    {
                        // Middle roots and children that are neither first nor last land here,
                        // using root-level x positions and a full-height vertical line.
                        horizontalStart = new Point(-3 + (indentWidth >> 1), 1 + (e.Bounds.Height >> 1));
                        horizontalEnd = new Point(-3 + indentWidth, 1 + (e.Bounds.Height >> 1));
                        verticalStart = new Point(-3 + (indentWidth >> 1), 0);
                        verticalEnd = new Point(-3 + (indentWidth >> 1), 1 + e.Bounds.Height);
                    }
                    gTreeNode.DrawLine(Pens.LightGray, horizontalStart, horizontalEnd);//横线
                    gTreeNode.DrawLine(Pens.LightGray, verticalStart, verticalEnd);//竖线
                }
                if (ImageList != null)
                {
                    Image img = null;
                    int imgIndex = ImageIndex;
                    // The control's ImageIndex is the default; a node's ImageIndex overrides it
                    // unless it equals NOIMAGE.
                    if (e.Node.ImageIndex != NOIMAGE) imgIndex = e.Node.ImageIndex;

                    if ((ImageList != null) && (ImageList.Images.Count != 0)) //有图片显示
                    {
                        if (imgIndex < 0)//图片的索引小于0
                        {
                            img = null;
                            // For a negative index the vertically centred image slot at nodeIndent
                            // is filled with BackColor.
                            Rectangle imageSlot = new Rectangle(nodeIndent, (e.Bounds.Height >> 1) - (ImageList.ImageSize.Height >> 1), ImageList.ImageSize.Width, ImageList.ImageSize.Height);
                            using (Brush backBrush = new SolidBrush(this.BackColor))
                            {
                                gTreeNode.FillRectangle(backBrush, imageSlot);
                            }
                        }
                        else//图片的索引大于等于0
                        {
                            img = ImageList.Images[imgIndex];
                            // Drawn unscaled 3 pixels left of nodeIndent and vertically centred: a
                            // 16-pixel image in a 16-pixel row at nodeIndent 29 lands at (26, 0).
                            gTreeNode.DrawImageUnscaled(img, nodeIndent - 3, (e.Bounds.Height >> 1) - (img.Height >> 1));//绘制图片
                        }
                    }
                }
                e.Graphics.DrawImage(buffer, e.Bounds.X, e.Bounds.Y);
                gTreeNode.Dispose();
                buffer.Dispose();
            }
            else
            {
                e.DrawDefault = true;
            }
        }//自定义的节点样式

        /// <summary>
        /// Expects a selected node, as SelectedNode is dereferenced directly; Index is the node's
        /// position among its siblings, not its level.
        /// </summary>
        private static int SelectionDepth(TreeView tv)
        {
            return tv.SelectedNode.Index;
        }

        /// <summary>
        /// Follows the last child down from the selection while each node is expanded; if selection
        /// A is expanded with last child B, and B is expanded with last child C, only C returns
        /// true.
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
        private static bool IsChildOfSelection(TreeNode node)
        {
            if (node.Parent == null) return false;
            if (node.Parent.IsSelected) return true;
            // Climbs one parent at a time, so the result is true when any ancestor, not just the
            // direct parent, is selected; root nodes return false.
            return IsChildOfSelection(node.Parent);
        }
        private static bool IsSelected(TreeNode node)
        {
            if (node.IsSelected)
                return true;
            return false;
        }
        /// <summary>
        /// Returns a full-width rectangle from the node's top to the bottom of its last visible
        /// descendant, found by recursing into the last child of each expanded node.
        /// </summary>
        private static Rectangle GetAllBounds(TreeNode treeNode)
        {
            if (!treeNode.IsExpanded || treeNode.LastNode == null)
                return new Rectangle(0, treeNode.Bounds.Top, treeNode.TreeView.Width,
                                     treeNode.Bounds.Height);
            var recBounds = GetAllBounds(treeNode.LastNode);
            // Example: a node at top 32 whose expanded subtree ends with a leaf row at top 80, 16
            // high, gives bottom 96 and height 64.
            var height = recBounds.Bottom - treeNode.Bounds.Top;
            var recTreeNode = new Rectangle(0, treeNode.Bounds.Top, treeNode.TreeView.Width, height);
            return recTreeNode;
        }
    }
}
