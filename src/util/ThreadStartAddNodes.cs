/*
 * Builds a WinForms tree menu from an XML definition file. LoadNode reads the file and calls
 * populateTreeControl, which moves itself onto the form's UI thread when needed and then recurses
 * through the XML. It makes one TreeNode per named element, keeps icons in a shared ImageList and
 * stores plugin instances in each node's Tag. Nodes for the AgencyTrade and BankInterface plugins
 * are held aside instead of shown and are copied onto Frame after loading. If auto logon is on, a
 * synthetic double-click on a chosen top-level node is raised on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using SysFrame.util;

namespace SysFrame.util
{
	public class ThreadStartAddNodes
	{
		/// <summary>
		/// Raised only by sendNodeDoubleClick, with left-button arguments that have zero clicks and
		/// zero coordinates.
		/// </summary>
		public event TreeNodeMouseClickEventHandler	NodeMouseDoubleClick;
        /// <summary>
        /// Root collection; its first node's TreeView is used to find the owning form, so it must
        /// belong to a TreeView and hold at least one node before loading.
        /// </summary>
        private TreeNodeCollection nodes;

        /// <summary>
        /// Shared by every node at 24x24 pixels; CreateDeptImageList keys images by file path so
        /// each file loads once.
        /// </summary>
        private ImageList TreeviewIL = new ImageList();
        //树型菜单定义文件
        private string xmlPath = string.Empty;
        private TreeNode _WebTreeNode;

        public TreeNode WebTreeNode
        {
            get { return _WebTreeNode; }
            set { _WebTreeNode = value; }
        }
        private TreeNode _AgencyTreeNode;

        public TreeNode AgencyTreeNode
        {
            get { return _AgencyTreeNode; }
            set { _AgencyTreeNode = value; }
        }
        private TreeNode _BankTreeNode;

        public TreeNode BankTreeNode
        {
            get { return _BankTreeNode; }
            set { _BankTreeNode = value; }
        }
		
		public ThreadStartAddNodes(TreeNodeCollection nodes,string xmlPath)
		{
			this.nodes = nodes;
			this.xmlPath = xmlPath;
			TreeviewIL.ImageSize = new Size(24, 24);
		}

        public void LoadNode()
        {
            try
            {
                //装载树型菜单
                XmlDataDocument xmlDocument = new XmlDataDocument();
                // A null resolver stops the loader from fetching external DTDs or entities.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(xmlPath);

                this.populateTreeControl(xmlDocument.DocumentElement, this.nodes);
                // Runs after the tree is built, so Frame receives whatever nodes were captured
                // during population; nodes never captured stay null.
                Frame.AgencyTreeNode = _AgencyTreeNode;
                Frame.BankTreeNode = _BankTreeNode;
                Frame.WebTreeNode = _WebTreeNode;
                //如果有自动登录别模块定义，则调用后续程序
                if (NodeMouseDoubleClick != null && Frame.autoLogon && nodes.Count > 0)
                    (nodes[0].TreeView.FindForm()).Invoke(new dSendNodeDoubleClick(this.sendNodeDoubleClick));
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Error, fnfe.Message);
                // Only a missing file is logged here before rethrowing; other exceptions pass
                // through without this log.
                throw;
            }
        }
		#region 发送双击事件
		private delegate void dSendNodeDoubleClick();
		private void sendNodeDoubleClick()
		{
			// Frame.autoLogonNodeId picks a root node; -1 or an index past the end skips the
			// event, but autoLogon is cleared either way, so a later load does not repeat it
			// unless it is set again.
			if(Frame.autoLogonNodeId<this.nodes.Count && Frame.autoLogonNodeId!=-1)
			{
                TreeNodeMouseClickEventArgs arg = new TreeNodeMouseClickEventArgs(this.nodes[Frame.autoLogonNodeId], MouseButtons.Left, 0, 0, 0);
				NodeMouseDoubleClick(this, arg);
			}
			Frame.autoLogon = false;
		}
		#endregion

		#region 树型菜单装载
		/// <summary>
		/// XML文档
		/// </summary>
		private delegate void dPopulateTreeControl(XmlNode document,TreeNodeCollection nodes);
		private void populateTreeControl(XmlNode document,TreeNodeCollection nodes)
		{
			try
			{
				// Off the UI thread, the method calls itself synchronously on the form's thread
				// with the same arguments and does no other work in this call.
				if (this.nodes[0].TreeView.FindForm().InvokeRequired)
				{
					(this.nodes[0].TreeView.FindForm()).Invoke(new dPopulateTreeControl(this.populateTreeControl), new Object[] { document, nodes });
				}
				else
				{
                    this.nodes[0].TreeView.ImageList = TreeviewIL;
					// Clearing first makes a reload replace the existing children instead of
					// appending to them.
					nodes.Clear();
					string itemLabel;
					foreach (XmlNode xmlNode in document.ChildNodes)
					{
						itemLabel = string.Empty;
						if (xmlNode.Attributes != null && xmlNode.Attributes["Name"] != null)
						{
							itemLabel = xmlNode.Attributes["Name"].Value;
						}
						// Children without a non-empty Name attribute, including comments and text
						// nodes, are skipped with a warning together with their subtrees.
						if (itemLabel.Length == 0)
						{
							MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Warn, "节点名称不能为空");
							continue;
						}
						// Display text prefers the node Value, then the Text attribute, then the
						// tag name; an element named Item with no Text attribute shows Item.
						string NDText = xmlNode.Value != null ? xmlNode.Value : (xmlNode.Attributes != null && xmlNode.Attributes["Text"] != null ? xmlNode.Attributes["Text"].Value : xmlNode.Name);
						string NDImageIco = "";
						string NDSelectImageIco = "";
						if (xmlNode.Attributes != null)
						{
							if (xmlNode.Attributes["ImageIco"] != null)
							{
								NDImageIco = xmlNode.Attributes["ImageIco"].Value;
							}
							if (xmlNode.Attributes["SelectImageIco"] != null)
							{
								NDSelectImageIco = xmlNode.Attributes["SelectImageIco"].Value;
							}
						}
                        string NDToolTip = xmlNode.Attributes != null && xmlNode.Attributes["ToolTip"] != null ? xmlNode.Attributes["ToolTip"].Value : xmlNode.Name;
						TreeNode newNode = new TreeNode();
						newNode.Name = itemLabel;
						newNode.ToolTipText = NDToolTip;
                        newNode.Text = NDText;
						// An empty icon path yields -1, which leaves the node on the TreeView's
						// default image.
						newNode.ImageIndex = CreateDeptImageList(this.TreeviewIL, NDImageIco);
						newNode.SelectedImageIndex = CreateDeptImageList(this.TreeviewIL, NDSelectImageIco);
						if (xmlNode.Attributes != null && xmlNode.Attributes["Plugins"] != null)
						{
							string pluginName = xmlNode.Attributes["Plugins"].Value;

							if (pluginName.Length > 0)
							{
								// Names are separated by semicolons and each is looked up by name
								// or assembly path; for example, with "A;B" where B is disabled,
								// only A's instance is stored.
								string[] arrPluginName = pluginName.Split(';');
								List<PluginInterface.IPlugin> plugins = new List<PluginInterface.IPlugin>();
								for (int i = 0; i < arrPluginName.Length; i++)
								{
									SysFrame.Types.AvailablePlugin availablePlugin = Global.Plugins.AvailablePlugins.Find(arrPluginName[i]);
									if (availablePlugin == null)
									{
										MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Warn, "没有找到插件" + arrPluginName[i]);
										continue;
									}
									if (!availablePlugin.Instance.IsEnable)
									{
										MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Warn, "插件不可用" + arrPluginName[i]);
										continue;
									}
                                    // Every plugin except the one listed as Web appends its text
                                    // and version to the node tooltip and to Frame.VersionInfo.
                                    if (arrPluginName[i] != "Web")
                                    {
                                        newNode.ToolTipText += "(" + availablePlugin.Instance.Text + "版本：" + availablePlugin.Instance.Version + ")";
                                        Frame.VersionInfo += "(" + availablePlugin.Instance.Text + "版本：" + availablePlugin.Instance.Version + ")";
                                    }
									plugins.Add(availablePlugin.Instance);
								}
								newNode.Tag = plugins;
							}
						}
						List<PluginInterface.IPlugin> plugs = newNode.Tag as List<PluginInterface.IPlugin>;
						// A node is kept only if it carries at least one usable plugin; a node
						// with no Plugins attribute, or whose plugins all failed, is dropped with
						// its subtree.
						if (plugs != null && plugs.Count > 0)
						{
							if (xmlNode.Attributes != null && xmlNode.Attributes["Plugins"] != null)
							{
								string PluginsName = xmlNode.Attributes["Plugins"].Value;
								// Only a Plugins value of exactly AgencyTrade or BankInterface is
								// held aside, and its children are not loaded; a later match
								// overwrites an earlier one.
								if (PluginsName.Equals("AgencyTrade"))
								{
                                    _AgencyTreeNode = newNode;
									continue;
								}
								else if (PluginsName.Equals("BankInterface"))
								{
									_BankTreeNode = newNode;
									continue;
								}
							}
							nodes.Add(newNode);
							// this.nodes stays the root during recursion, so the thread check
							// always uses the same form.
							populateTreeControl(xmlNode, newNode.Nodes);
						}
					}
				}
			}
			catch (Exception e)
			{
                MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Error, e.Message);
                // Each recursion level catches, logs and rethrows, so one error is logged once per
                // nesting level.
                throw;
			}
		}

		/// <summary>
		/// 创建树型菜单的图片
		/// </summary>
		/// <param name="treeviewIL"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static int CreateDeptImageList(ImageList treeviewIL, string path)
		{
			int result = -1;
			treeviewIL.ColorDepth = ColorDepth.Depth32Bit;

			try
			{
				if (treeviewIL != null && path != null && path.Length > 0)
				{
					// Paths serve as image keys, so an icon used on ten nodes is loaded once and
					// its existing index reused.
					if (treeviewIL.Images.ContainsKey(path))
					{
						result = treeviewIL.Images.IndexOfKey(path);
					}
					else
					{
						System.Drawing.Image image = System.Drawing.Image.FromFile(path);

						treeviewIL.Images.Add(path, image);


						// The new image is last, so its index is Count - 1; a missing or
						// unreadable file throws, is logged and propagates through
						// populateTreeControl.
						result = treeviewIL.Images.Count - 1;
					}
				}
			}
			catch (Exception e)
			{
                MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Error, e.Message);
                throw;
			}
			return result;
		}
		#endregion
	}
}
