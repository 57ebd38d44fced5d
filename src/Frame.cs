/*
 * Runs the main window of a plugin-driven client: a tree on the left whose root nodes carry a
 * List<IPlugin> in their Tag, and a split area on the right where the chosen plugin's form is
 * embedded. The constructor turns key=value arguments into Global.htArgs, Load applies branding
 * and the "Systems" config section, and the nodes are then loaded from a node file. Before login,
 * a node click opens a login dialog; after login, clicks go through treeViewMenu_AfterSelect to
 * displayPluginForm, and the first main form goes through LoginProgressWorker, which hands the
 * plugin its callbacks for progress, messages, logout, tree lock and reload. The flags isLogin,
 * isAgencyLogin, bfirst, bAgencyfirst, AfterSelect and IsScreenLock coordinate these paths, and
 * every logout path resets them before reloading plugins and nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AppUpdate;
using DIYForm;
using PluginInterface;
using SysFrame.Properties;
using SysFrame.util;
using MELNOTOR.Log;
using ToolsLibrary.Notifier;
using ToolsLibrary.util;
using Timer = System.Timers.Timer;

namespace SysFrame
{
	public class Frame : MyForm
	{
		/// <summary>
		/// Pairs a form with the plugin that produced it, so both travel through
		/// LoginProgressWorker from the RunWorkerAsync argument to RunWorkerCompleted's Result.
		/// </summary>
		private class FormandPlugin
		{
			public Form form;

			public IPlugin plugin;
		}

		private delegate void InvokerefreshPanel();

		private delegate void MessagePlay();

		public delegate void ReLoadHanlder();

		private delegate void ResetMessageTimerEvent(TreeNode treeNode);

		private delegate void TreeLock(bool _lock);

		private delegate void selectTreeViewCallBack();

		/// <summary>
		/// System-menu Close command id; Frame_Load and OnResize pass it to EnableMenuItem together
		/// with MF_ENABLED so Close stays usable after style and state changes.
		/// </summary>
		private const uint SC_CLOSE = 61536u;

		private const uint MF_ENABLED = 0u;

		private const int SPI_GETWORKAREA = 48;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, so its handler marshals to the UI
        /// thread with BeginInvoke. The constructor sets a 400 ms interval, NewMessagePlay starts
        /// it and ResetMessageTimer stops it.
        /// </summary>
        private Timer timerMessage = new Timer();

		/// <summary>
		/// Set to the inverse of the argument in SetTreeLockThread, so it is true while a plugin
		/// has disabled the tree. While it is set, SystemMessage ignores messages and
		/// treeView_AfterSelect takes its locked branch.
		/// </summary>
		private bool IsScreenLock;

		private EventUnLock UnLockEvent;

		/// <summary>
		/// Last non-minimized window state recorded by OnResize; SystemMessage and the tray Open
		/// item restore a minimized window to it.
		/// </summary>
		private FormWindowState _WindowState;

		/// <summary>
		/// True until the first main trade form after a login has gone through the progress worker;
		/// every logout path sets it back to true.
		/// </summary>
		private bool bfirst = true;

		/// <summary>
		/// Plays the same role as bfirst for the main form shown after an agency login;
		/// SetAgencyLogOut resets it.
		/// </summary>
		private bool bAgencyfirst = true;

		private string[] Args;

		public static bool autoLogon = false;

		/// <summary>
		/// Stays -1 unless an "autologon" argument parses as an integer.
		/// </summary>
		public static int autoLogonNodeId = -1;

		public static string VersionInfo = "";

		/// <summary>
		/// Image index of the message node saved at the start of each flash "on" phase, so the
		/// "off" phase and ResetMessageTimer can put it back.
		/// </summary>
		private int ImageIndex;

		private bool playImage;

		private TreeNode MessageTreeNode;

		private bool updateClose;

		private Thread startCheckUpdate;

		public bool isLogin;

		public bool isAgencyLogin;

		public string marketInfoAddress = string.Empty;

		public static TreeNode AgencyTreeNode = null;

		public static TreeNode BankTreeNode = null;

		public static TreeNode WebTreeNode = null;

		private string UserName = string.Empty;

		private string PassWord = string.Empty;

		/// <summary>
		/// Original text of the message node while the new-message suffix is shown; an empty value
		/// means no flashing is in progress.
		/// </summary>
		private string MessageTreeNodeText = string.Empty;

		/// <summary>
		/// Copied from the AutoUpdate config value; StartCheckUpdate does nothing when it is false.
		/// </summary>
		private bool bUpdate = true;

		/// <summary>
		/// The "Systems" config section read in SetControlText; the login paths, the system-switch
		/// launch and RunWorkerCompleted all read keys from it later.
		/// </summary>
		private Hashtable htConfig;

		private Thread loadnodeThread;

		/// <summary>
		/// While true, treeView_BeforeSelect accepts programmatic selections, which lets
		/// firstSelectTreeView move the selection.
		/// </summary>
		private bool firstRunAfterLogin;

		/// <summary>
		/// Re-entrancy guard for treeViewMenu_AfterSelect. That method can show modal dialogs and
		/// is called from several handlers, so the flag stops a nested call from displaying plugins
		/// twice.
		/// </summary>
		private bool AfterSelect;

		private IPlugin curLoginPlugin;

		/// <summary>
		/// Holds the embedded Panel2 form while Panel2 is shrunk by the lock request; renewPanel2
		/// adds it back, and Panel2's paint handler draws its icon and title.
		/// </summary>
		private Form curForm;

		/// <summary>
		/// Seven-point outline written by splitContainerForm_Panel2_Paint and hit-tested by
		/// splitContainerForm_Panel2_MouseClick; the first and last points are equal, so the
		/// polygon is closed.
		/// </summary>
		private Point[] pt = new Point[7];

		/// <summary>
		/// Holds Panel2's extent along the horizontal split (container height minus splitter
		/// distance) taken just before the lock shrinks it, so renewPanel2 can restore the same
		/// size.
		/// </summary>
		private int panel2Width;

		private object Reloading = new object();

		private Font tagFont = new Font("Helvetica", 8f, FontStyle.Bold);

		private IContainer components;

		private SplitContainer splitContainerMain;

		private SplitContainer splitContainer1;

		private Label lbMinTreeView;

		private Panel zcjsPanel;

		private Label zcjsLabel;

		private System.Windows.Forms.Timer zcjsTimer;

		private BackgroundWorker LoginProgressWorker;

		private TradePlugin.ProgressControl ProgressCtrl;

		private CustomSplitContainer splitContainerForm;

		private NotifyIcon notifyIconSysFrame;

		private ContextMenuStrip notifyIconSysFrameMenuStrip;

		private ToolStripMenuItem OPenToolStripMenuItem;

		private ToolStripSeparator toolStripSeparator1;

		private ToolStripMenuItem ExitToolStripMenuItem;

		public TreeViewEx treeView;

        private Button btnExchange;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowLong(HandleRef hWnd, int nIndex);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hwnd, bool bRevert);

		[DllImport("user32.dll")]
		private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

		[DllImport("user32.dll")]
		public static extern int MoveWindow(int hwnd, int x, int y, int nWidth, int nHeight, int bRepaint);

		[DllImport("user32.dll ")]
		public static extern int SystemParametersInfo(int uAction, int uParam, ref Rectangle rc, int fuWinIni);

		/// <summary>
		/// The chained this(args) constructor runs first, which parses the arguments and builds the
		/// controls. Only then are the positional user name and password taken from the same array,
		/// so Args[0] may also be a key=value entry.
		/// </summary>
		public Frame(string[] args, IPlugin plugin) : this(args)
		{
			if (plugin != null)
			{
				curLoginPlugin = plugin;
			}
			Args = args;
			if (Args.Length > 0)
			{
				UserName = Args[0];
				if (Args.Length > 1)
				{
					PassWord = Args[1];
				}
			}
		}

		/// <summary>
		/// Does nothing until the node loader has replaced the single placeholder node (Count &gt;
		/// 1). It then appends the identity-dependent and user nodes and selects the "timebargin"
		/// node. treeViewMenu_AfterSelect is not wired to the tree's AfterSelect event, so it is
		/// called directly.
		/// </summary>
		public void publicLogin()
		{
			if (treeView.Nodes.Count > 1)
			{
				AddBankNode();
				addAgencyNode();
				addNodeChild();
				TreeNode treeNode = treeView.Nodes["timebargin"];
				treeView.SelectedNode = treeNode;
				treeView.Focus();
				TreeViewEventArgs e = new TreeViewEventArgs(treeNode);
				treeViewMenu_AfterSelect(this, e);
			}
		}

		public Frame(string[] args)
		{
			// Double buffering with user and WM_PAINT-only painting reduces flicker; the
			// Environment.Version check chooses the older DoubleBuffer flag on runtimes before
			// 2.0.
			SetStyle(ControlStyles.UserPaint, value: true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
			if (Environment.Version.Major < 2)
			{
				SetStyle(ControlStyles.DoubleBuffer, value: true);
			}
			else
			{
				SetStyle(ControlStyles.OptimizedDoubleBuffer, value: true);
			}
			InitializeComponent();
			timerMessage.Interval = 400.0;
			timerMessage.Stop();
			timerMessage.Elapsed += timerMessage_Tick;
			// Each argument is split at its first '=': "x=100" gives key "x" and value "100", and
			// "a=b=c" gives key "a" and value "b=c". Arguments without '=' are skipped, and for a
			// repeated key the first value wins.
			if (args.Length > 0)
			{
				string key = string.Empty;
				string value = string.Empty;
				foreach (string arg in args)
				{
					int separatorIndex = arg.IndexOf("=");
					if (separatorIndex != -1)
					{
						key = arg.Substring(0, separatorIndex);
						value = arg.Substring(separatorIndex + 1);
						if (!Global.htArgs.ContainsKey(key))
						{
							Global.htArgs.Add(key, value);
						}
					}
				}
			}
			Hashtable htArgs = Global.htArgs;
			string argValue;
			// A non-integer autologon value turns autoLogon back off and only logs the parse
			// error.
			if (htArgs != null && htArgs.ContainsKey("autologon"))
			{
				autoLogon = true;
				argValue = htArgs["autologon"].ToString();
				try
				{
					autoLogonNodeId = int.Parse(argValue);
				}
				catch (Exception ex)
				{
					autoLogon = false;
					Logger.wirte(MsgType.ERROR, ex.Message);
				}
			}
			// When width or height fails to parse, the error is logged and the designer size is
			// kept.
			argValue = ((htArgs != null && htArgs.ContainsKey("width")) ? htArgs["width"].ToString() : null);
			if (argValue != null)
			{
				try
				{
					base.Width = int.Parse(argValue);
				}
				catch (Exception ex)
				{
					Logger.wirte(MsgType.ERROR, ex.Message);
				}
			}
			argValue = ((htArgs != null && htArgs.ContainsKey("height")) ? htArgs["height"].ToString() : null);
			if (argValue != null)
			{
				try
				{
					base.Height = int.Parse(argValue);
				}
				catch (Exception ex)
				{
					Logger.wirte(MsgType.ERROR, ex.Message);
				}
			}
			string xText = null;
			if (htArgs != null)
			{
				xText = (htArgs.ContainsKey("x") ? htArgs["x"].ToString() : null);
				argValue = (htArgs.ContainsKey("y") ? htArgs["y"].ToString() : null);
			}
			// The location is applied only when both x and y are present. Setting StartPosition to
			// Manual first stops the designer's CenterScreen from overriding it.
			if (xText != null && argValue != null)
			{
				try
				{
					base.StartPosition = FormStartPosition.Manual;
					base.Location = new Point(int.Parse(xText), int.Parse(argValue));
				}
				catch (Exception ex)
				{
					Logger.wirte(MsgType.ERROR, ex.Message);
				}
			}
			// Only the presence of the key matters; its value is never read.
			if (htArgs != null && htArgs.ContainsKey("Minimized"))
			{
				base.WindowState = FormWindowState.Minimized;
			}
		}

		/// <summary>
		/// Handed to the plugin through SetPlayMessage; it only starts the timer, so a plugin can
		/// call it from any thread.
		/// </summary>
		private void NewMessagePlay()
		{
			timerMessage.Start();
		}

		private void timerMessage_Tick(object sender, EventArgs e)
		{
			try
			{
				BeginInvoke(new MessagePlay(InvokeMessagePlay));
			}
			catch (Exception ex)
			{
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Acts on the first root node whose first plugin is named "Message". The first tick saves
		/// the node text, appends the new-message suffix and records MessageTreeNode. Each tick
		/// then flips playImage, alternating the node image with index -3 and the tray icon with a
		/// transparent one, so one full blink takes two ticks (800 ms). A root node whose Tag is
		/// not a plugin list makes the cast throw, and the catch logs it.
		/// </summary>
		private void InvokeMessagePlay()
		{
			try
			{
				foreach (TreeNode node in treeView.Nodes)
				{
					List<IPlugin> list = (List<IPlugin>)node.Tag;
					if (list != null && list.Count > 0 && list[0].Name.CompareTo("Message") == 0)
					{
						if (MessageTreeNodeText.Trim().Length == 0)
						{
							MessageTreeNodeText = node.Text;
							node.Text = string.Format("{0}(有新消息)", MessageTreeNodeText);
							notifyIconSysFrame.Text = "有新公告消息";
							MessageTreeNode = node;
						}
						playImage = !playImage;
						if (playImage)
						{
							ImageIndex = node.ImageIndex;
							node.ImageIndex = -3;
							notifyIconSysFrame.Icon = Resources.Transparent;
						}
						else
						{
							node.ImageIndex = ImageIndex;
							notifyIconSysFrame.Icon = base.Icon;
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// If SetControlText fails, the error is shown and Close is requested, but the rest of Load
		/// still runs. Removing the border drops the style bits, so the two style values held in
		/// the locals are ORed back into the window style long read at index -16, and the Close
		/// item of the system menu is enabled again.
		/// </summary>
		private void Frame_Load(object sender, EventArgs e)
		{
			if (!SetControlText())
			{
				MessageBox.Show("没有发现资源文件，系统将退出！", "查找资源文件", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
			}
			int sysMenuStyle = 524288;
			base.FormBorderStyle = FormBorderStyle.None;
			int minimizeBoxStyle = 131072;
			int windowLong = GetWindowLong(new HandleRef(this, base.Handle), -16);
			SetWindowLong(new HandleRef(this, base.Handle), -16, windowLong | minimizeBoxStyle | sysMenuStyle);
			IntPtr systemMenu = GetSystemMenu(base.Handle, bRevert: false);
			if (systemMenu != IntPtr.Zero)
			{
				EnableMenuItem(systemMenu, SC_CLOSE, MF_ENABLED);
			}
		}

		/// <summary>
		/// The commitment dialog is skipped when IsDisplayCommit is off, when FirstLogon is true
		/// (its default), or when IsDisplayCommitday equals today's short date string. Answering No
		/// returns before the last-login popup. The popup appears only when a last login time
		/// exists, IsDisplayLastIP allows it and both resource images load.
		/// </summary>
		private void oneRunSuccess()
		{
			bool isDisplayCommit = Tools.StrToBool((string)htConfig["IsDisplayCommit"], false);
			bool firstLogon = Tools.StrToBool((string)htConfig["FirstLogon"], true);
			bool isDisplayLastIP = Tools.StrToBool((string)htConfig["IsDisplayLastIP"], true);
			string commitDay = (string)htConfig["IsDisplayCommitday"];
			if (isDisplayCommit && !firstLogon && !commitDay.Equals(DateTime.Now.Date.ToShortDateString()))
			{
				CommitForm commitForm = new CommitForm();
				commitForm.ShowDialog();
				if (commitForm.DialogResult == DialogResult.No)
				{
					return;
				}
			}
			LogonInfo sysLogonInfo = Global.Plugins.SysLogonInfo;
			if (sysLogonInfo.LastTime != null && sysLogonInfo.LastTime.Length > 0 && isDisplayLastIP)
			{
				Image infoImage = (Image)Global.Plugins.SysResourceManager.GetObject("TradeImg_InfoPic");
				Image closeImage = (Image)Global.Plugins.SysResourceManager.GetObject("TradeImg_InfoClose");
				if (infoImage != null && closeImage != null)
				{
					System.Drawing.Bitmap infoBitmap = new System.Drawing.Bitmap(infoImage);
                    System.Drawing.Bitmap closeBitmap = new System.Drawing.Bitmap(closeImage);
                    TaskbarNotifier taskbarNotifier = new TaskbarNotifier();
					taskbarNotifier.SetBackgroundBitmap(infoBitmap, Color.FromArgb(0, 0, 255));
					taskbarNotifier.SetCloseBitmap(closeBitmap, Color.FromArgb(0, 0, 255), new Point(210, 5));
					taskbarNotifier.TitleRectangle = new Rectangle(70, 30, 85, 22);
					taskbarNotifier.ContentRectangle = new Rectangle(41, 60, 150, 52);
					taskbarNotifier.AutoHide = true;
					taskbarNotifier.Show("登录提醒", "上次登录时间：" + sysLogonInfo.LastTime.ToString() + "\r\n上次登录IP：" + sysLogonInfo.LastIP.ToString(), 500, 5000, 500);
				}
			}
		}

		/// <summary>
		/// Applies branding, the tray icon, config and the initial node load in that order. It
		/// returns false only when one of these steps throws; the error has been shown and logged
		/// by then.
		/// </summary>
		private bool SetControlText()
		{
			string configPath = AppDomain.CurrentDomain.BaseDirectory + "CustomProperties.xml";
			try
			{
				if (File.Exists(configPath))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(configPath);
					XmlNode documentElement = xmlDocument.DocumentElement;
					if (Global.cProperties == null)
					{
						Global.cProperties = new CustomProperties();
					}
					// Each of the four elements must exist; a missing one makes SelectSingleNode
					// return null, the InnerText access throws, and the method returns false.
					Global.cProperties.ImagePath = documentElement.SelectSingleNode("ImagePath").InnerText;
					Global.cProperties.IconPath = documentElement.SelectSingleNode("IconPath").InnerText;
					Global.cProperties.Title = documentElement.SelectSingleNode("Title").InnerText;
					Global.cProperties.Version = documentElement.SelectSingleNode("Version").InnerText;
				}
				else
				{
					// Without the properties file, the image and icon paths default under the base
					// directory and a built-in title and version are used.
					Global.cProperties.ImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Custom", "Main.jpg");
					Global.cProperties.IconPath = AppDomain.CurrentDomain.BaseDirectory + "Custom\\logo.ico";
					Global.cProperties.Title = "贵金属交易系统交易软件";
					Global.cProperties.Version = "2.0.0.0";
				}
				// When the configured files are absent, the background and icon fall back to the
				// resource manager; in both cases the icon is also published to
				// Global.Plugins.SystemIcon.
				if (File.Exists(Global.cProperties.ImagePath))
				{
					splitContainerForm.Panel1.BackgroundImage = Image.FromFile(Global.cProperties.ImagePath);
				}
				else
				{
					splitContainerForm.Panel1.BackgroundImage = (Image)Global.Plugins.PMESResourceManager.GetObject("main.jpg");
				}
				if (File.Exists(Global.cProperties.IconPath))
				{
					base.Icon = new Icon(Global.cProperties.IconPath);
					Global.Plugins.SystemIcon = base.Icon;
				}
				else
				{
					base.Icon = (Icon)Global.Plugins.PMESResourceManager.GetObject("Main.ico");
					Global.Plugins.SystemIcon = base.Icon;
				}
				if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "ZENVOVEL.xml"))
				{
					XmlDocument versionDocument = new XmlDocument();
					versionDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "ZENVOVEL.xml");
					string innerText = versionDocument.SelectSingleNode("CONFIG").SelectSingleNode("COMPONENT").SelectSingleNode("Version")
						.InnerText;
                    string[] versionParts = innerText.Split('.');
					string version = string.Empty;
                    if (versionParts.Length >= 2)
					{
						version = $"{versionParts[0]}.{versionParts[1]}";
					}
					Text = Global.cProperties.Title + version;
					Global.Plugins.SystemText = Global.cProperties.Title;
					Global.Plugins.SystamVersion = version;
				}
				splitContainerMain.Panel1.BackgroundImage = (Image)Global.Plugins.SysResourceManager.GetObject("title.jpg");
				notifyIconSysFrame.Icon = base.Icon;
				notifyIconSysFrame.Text = Text;
				notifyIconSysFrame.BalloonTipIcon = ToolTipIcon.Info;
				notifyIconSysFrame.BalloonTipTitle = (notifyIconSysFrame.BalloonTipText = Text);
				// MarketInfo is read once by cast and then, when the key exists, replaced by its
				// trimmed string; Frame_Shown opens a market window only when the result is
				// non-empty.
				htConfig = Global.Plugins.ConfigurationInfo.getSection("Systems");
				if (htConfig != null)
				{
					bUpdate = Tools.StrToBool((string)htConfig["AutoUpdate"]);
					marketInfoAddress = (string)htConfig["MarketInfo"];
					if (htConfig.ContainsKey("MarketInfo"))
					{
						marketInfoAddress = htConfig["MarketInfo"].ToString().Trim();
					}
				}
				Global.Plugins.PluginCommunicateInfoEvent += Plugins_PluginCommunicateInfoEvent;
				treeView.ShowNodeToolTips = true;
				// This placeholder keeps the root count at 1 until the loader adds the real nodes;
				// selectTreeView and publicLogin wait for a count above 1.
				treeView.Nodes.Add(new TreeNode("正在载入.."));
				ThreadStartAddNodes threadStartAddNodes = new ThreadStartAddNodes(treeView.Nodes, "nodes.xml");
				threadStartAddNodes.NodeMouseDoubleClick += treeViewMenu_NodeMouseDoubleClick;
				threadStartAddNodes.LoadNode();
				// 300 is an out-of-range default, so the colour is applied only when all three
				// components are configured and below 256. For example, R=30 and G=60 with B
				// missing gives B=300, and the tree keeps its designer colour.
				int red = Tools.StrToInt((string)htConfig?["ColorR"], 300);
				int green = Tools.StrToInt((string)htConfig?["ColorG"], 300);
				int blue = Tools.StrToInt((string)htConfig?["ColorB"], 300);
				if (blue < 256 && red < 256 && green < 256)
				{
					treeView.BackColor = Color.FromArgb((byte)red, (byte)green, (byte)blue);
				}
				// When already logged in at load time, a background thread waits for the nodes and
				// then selects the node of the plugin used to log in.
				if (isLogin)
				{
					Thread thread = new Thread(selectTreeView);
					thread.Start();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Spins until the node loader has added more than the placeholder, waits for the window
		/// handle, then uses Invoke to run firstSelectTreeView on the UI thread.
		/// </summary>
		private void selectTreeView()
		{
			do
			{
			}
			while (treeView.Nodes.Count <= 1);
			selectTreeViewCallBack method = firstSelectTreeView;
			WaitForHandle();
			Invoke(method);
		}

		private void WaitForHandle()
		{
			while (!base.IsHandleCreated)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Sets firstRunAfterLogin so treeView_BeforeSelect lets the programmatic selection
		/// through. It selects the first node whose plugin list contains curLoginPlugin by
		/// reference. It stops at the first node with a null Tag; when no match is found, the flag
		/// stays true.
		/// </summary>
		private void firstSelectTreeView()
		{
			firstRunAfterLogin = true;
			foreach (TreeNode node in treeView.Nodes)
			{
				List<IPlugin> list = (List<IPlugin>)node.Tag;
				if (list == null)
				{
					return;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] == curLoginPlugin)
					{
						treeView.SelectedNode = node;
						treeView.Focus();
						firstRunAfterLogin = false;
						return;
					}
				}
			}
		}

		private void SetAgencyLogOut()
		{
			isAgencyLogin = false;
			bAgencyfirst = true;
		}

		/// <summary>
		/// Plugin callback registered through SetLockTree. An argument of true enables the tree and
		/// false locks it, and the flag is stored inverted in IsScreenLock.
		/// </summary>
		private void SetTreeLock(bool Lock)
		{
			SetTreeLockThread(Lock);
		}

		private void SetTreeLockThread(bool _lock)
		{
			IsScreenLock = !_lock;
			// Invoke blocks the calling plugin thread until the UI thread has applied the lock.
			Invoke(new TreeLock(InvokeSetTreeLockThread), _lock);
		}

		/// <summary>
		/// Before the tree is disabled, the root node whose first plugin is named "Trade" is
		/// selected and displayed, so the locked screen shows the trade form.
		/// </summary>
		private void InvokeSetTreeLockThread(bool _lock)
		{
			if (!_lock)
			{
				foreach (TreeNode node in treeView.Nodes)
				{
					List<IPlugin> list = (List<IPlugin>)node.Tag;
					if (list[0].Name.CompareTo("Trade") == 0)
					{
						TreeViewEventArgs e = new TreeViewEventArgs(node);
						treeView.SelectedNode = node;
						treeViewMenu_AfterSelect(this, e);
						break;
					}
				}
			}
			treeView.Enabled = _lock;
		}

		/// <summary>
		/// Message callback registered through SetMessageEvent, and also called from the tray Open
		/// item. It opens the message node's plugin, stops the flashing and brings the window back.
		/// Toggling TopMost on and off raises the window without leaving it topmost.
		/// </summary>
		private void SystemMessage(object sender, EventArgs e)
		{
			try
			{
				if (IsScreenLock)
				{
					return;
				}
				foreach (TreeNode node in treeView.Nodes)
				{
					List<IPlugin> list = (List<IPlugin>)node.Tag;
					if (list[0].Name.CompareTo("Message") == 0)
					{
						TreeViewEventArgs messageArgs = new TreeViewEventArgs(node);
						treeView.SelectedNode = node;
						treeViewMenu_AfterSelect(this, messageArgs);
						Invoke(new ResetMessageTimerEvent(ResetMessageTimer), node);
						break;
					}
				}
				if (base.WindowState == FormWindowState.Minimized)
				{
					base.WindowState = _WindowState;
				}
				else if (base.WindowState == FormWindowState.Maximized)
				{
					base.WindowState = FormWindowState.Maximized;
				}
				base.TopMost = true;
				base.TopMost = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// A close requested by the updater sets updateClose and skips the confirmation. Otherwise
		/// cancelling the prompt sets e.Cancel. Confirming closes all plugins, then kills every
		/// process with the given name, which can include this process.
		/// </summary>
		private void Frame_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				if (!updateClose)
				{
					if (MessageBox.Show("确定要退出程序吗？", "信息提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
					{
						e.Cancel = true;
					}
					else
					{
						Global.Plugins.ClosePlugins();
						Process[] processesByName = Process.GetProcessesByName("MetalSysFrame");
						if (processesByName.Length != 0)
						{
							foreach (Process process in processesByName)
							{
								process.Kill();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// The tray icon is disposed explicitly so it does not stay in the notification area after
		/// exit, and the update thread is aborted if it is still running.
		/// </summary>
		private void Frame_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				if (startCheckUpdate != null && startCheckUpdate.IsAlive)
				{
					startCheckUpdate.Abort();
				}
				timerMessage.Stop();
				notifyIconSysFrame.Dispose();
				base.Dispose();
				Application.ExitThread();
				Application.Exit();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// An address that is not a valid URI makes the Uri constructor throw, and the error is
		/// shown through the catch.
		/// </summary>
		private void Frame_Shown(object sender, EventArgs e)
		{
			try
			{
				base.TopMost = false;
				if (marketInfoAddress != null && marketInfoAddress.Length > 0)
				{
					MarketInfo marketInfo = new MarketInfo(new Uri(marketInfoAddress));
					marketInfo.Show();
				}
				if (isLogin)
				{
					publicLogin();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void StartCheckUpdate()
		{
			if (!bUpdate)
			{
				return;
			}
			// CheckUpdate takes an object parameter, so the thread uses ParameterizedThreadStart,
			// and Start() passes null.
			startCheckUpdate = new Thread(CheckUpdate);
			startCheckUpdate.Start();
		}

		/// <summary>
		/// Update level 1 installs without asking; any other level asks first. Both paths set
		/// updateClose before posting Close to the UI thread, so Frame_FormClosing does not ask the
		/// user to confirm exit.
		/// </summary>
		private void CheckUpdate(object nul)
		{
			try
			{
				CheckForUpdate checkForUpdate = new CheckForUpdate("UpdateList.xml");
				if (checkForUpdate.StartCheck())
				{
					if (checkForUpdate.UpdateLevel == 1)
					{
						checkForUpdate.StartUpdate();
						updateClose = true;
						BeginInvoke(new MethodInvoker(Close));
					}
					else if (MessageBox.Show(Form.ActiveForm, "检查到新的更新，是否更新程序！", "程序更新", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
					{
						checkForUpdate.StartUpdate();
						updateClose = true;
						BeginInvoke(new MethodInvoker(Close));
					}
				}
			}
			catch (Exception ex)
			{
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void splitContainerMain_Panel1_Resize(object sender, EventArgs e)
		{
			try
			{
				// Centres the collapse handle vertically: a 603 px container with a 200 px label
				// gives Top = 201.
				lbMinTreeView.Top = (splitContainerMain.Height - lbMinTreeView.Height) / 2;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void lbMinTreeView_Click(object sender, EventArgs e)
		{
			try
			{
				if (splitContainer1.Panel1Collapsed)
				{
					splitContainer1.Panel1Collapsed = false;
					lbMinTreeView.Image = Resources.left;
				}
				else
				{
					splitContainer1.Panel1Collapsed = true;
					lbMinTreeView.Image = Resources.right;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void lbMinTreeView_MouseEnter(object sender, EventArgs e)
		{
			Cursor = Cursors.Hand;
		}

		private void lbMinTreeView_MouseLeave(object sender, EventArgs e)
		{
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Cancels selections that do not come from mouse or keyboard (Action Unknown, meaning
		/// programmatic SelectedNode changes) unless firstRunAfterLogin is set.
		/// </summary>
		private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Action == TreeViewAction.Unknown && !firstRunAfterLogin)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Does nothing before login or for nodes without a plugin list. An agency node needs its
		/// own login dialog first, and while an agency session is active, other nodes are ignored
		/// here; treeView_AfterSelect handles leaving that session. Every plugin in the node's list
		/// is displayed, and refreshPanel then trims the panels. The guard flag is cleared on every
		/// exit path.
		/// </summary>
		private void treeViewMenu_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (!AfterSelect)
			{
				AfterSelect = true;
				try
				{
					if (isLogin)
					{
						List<IPlugin> list = (List<IPlugin>)e.Node.Tag;
						if (list == null)
						{
							AfterSelect = false;
							return;
						}
						if (list[0].Name.Equals("AgencyTrade") && !isAgencyLogin)
						{
							LoginForm loginForm = new LoginForm(list[0], true);
							if (loginForm.ShowDialog() == DialogResult.OK)
							{
								bAgencyfirst = true;
								isAgencyLogin = true;
							}
							else
							{
								AfterSelect = false;
								isAgencyLogin = false;
								return;
							}
						}
						else if (!list[0].Name.Equals("AgencyTrade") && isAgencyLogin)
						{
							AfterSelect = false;
							return;
						}
						for (int i = 0; i < list.Count; i++)
						{
							displayPluginForm(list[i]);
						}
						refreshPanel();
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Logger.wirte(MsgType.ERROR, ex.Message);
					AfterSelect = false;
				}
				AfterSelect = false;
			}
		}

		/// <summary>
		/// Removes controls at index 0 until one remains, so Panel1 keeps the control with the
		/// highest index, which is the one added last. Panel2 loses at most one control per call.
		/// </summary>
		private void refreshPanel()
		{
			try
			{
				if (splitContainerForm.Panel1.Controls.Count > 1)
				{
					while (splitContainerForm.Panel1.Controls.Count != 1)
					{
						splitContainerForm.Panel1.Controls.RemoveAt(0);
					}
				}
				if (splitContainerForm.Panel2.Controls.Count > 1)
				{
					splitContainerForm.Panel2.Controls.RemoveAt(0);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Calls GetForm(true) on the message, bank interface, web and report plugins and discards
		/// the results, so their forms are created ahead of use. Name matching ignores case.
		/// </summary>
		private void LoadWebForm()
		{
			try
			{
				foreach (TreeNode node in treeView.Nodes)
				{
					List<IPlugin> list = (List<IPlugin>)node.Tag;
					if (list[0].Name.ToLower().CompareTo("message") == 0 || list[0].Name.ToLower().CompareTo("bankinterface") == 0 || list[0].Name.ToLower().CompareTo("web") == 0 || list[0].Name.ToLower().CompareTo("report") == 0)
					{
						string message = string.Empty;
						list[0].GetForm(true, ref message);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Plugins named "web" (case-insensitive) are never displayed here. A null form is turned
		/// into an exception that carries the plugin's message and is shown by the catch. After
		/// login, the first TMainForm, or the first one after an agency login, goes through the
		/// progress worker with only ProgressCtrl in Panel1. Other forms are embedded into Panel1.
		/// The DisplayType block that follows runs before and after login for every form except
		/// TMainForm.
		/// </summary>
		private void displayPluginForm(IPlugin plugin)
		{
			if (plugin != null && !plugin.Name.ToLower().Equals("web"))
			{
				Form form = null;
				string message = string.Empty;
				try
				{
					form = plugin.GetForm(isLogin, ref message);
					if (form == null)
					{
						throw new Exception(string.Format("加载失败！{0}", message));
					}
					if (isLogin)
					{
						if (form.Name.CompareTo("TMainForm") == 0)
						{
							if (bfirst)
							{
								FormandPlugin formandPlugin = new FormandPlugin();
								formandPlugin.form = form;
								formandPlugin.plugin = plugin;
								splitContainerForm.Panel1.Controls.Clear();
								splitContainerForm.Panel1.Controls.Add(ProgressCtrl);
								ProgressCtrl.InitProgressCtrl();
								ProgressCtrl.Visible = true;
								LoginProgressWorker.RunWorkerAsync(formandPlugin);
								bfirst = false;
							}
							else if (isAgencyLogin && bAgencyfirst)
							{
								FormandPlugin agencyFormandPlugin = new FormandPlugin();
								agencyFormandPlugin.form = form;
								agencyFormandPlugin.plugin = plugin;
								splitContainerForm.Panel1.Controls.Clear();
								splitContainerForm.Panel1.Controls.Add(ProgressCtrl);
								ProgressCtrl.InitProgressCtrl();
								ProgressCtrl.Visible = true;
								LoginProgressWorker.RunWorkerAsync(agencyFormandPlugin);
								bAgencyfirst = false;
							}
							else
							{
								splitContainerForm.Panel2Collapsed = true;
								form.TopLevel = false;
								form.ControlBox = false;
								form.Dock = DockStyle.Fill;
								form.FormBorderStyle = FormBorderStyle.None;
								splitContainerForm.Panel1.Controls.Add(form);
								form.Show();
							}
						}
						else
						{
							splitContainerForm.Panel2Collapsed = true;
							form.TopLevel = false;
							form.ControlBox = false;
							form.Dock = DockStyle.Fill;
							form.FormBorderStyle = FormBorderStyle.None;
							splitContainerForm.Panel1.Controls.Add(form);
							form.Show();
						}
					}
					if (form != null)
					{
						if (form.Name.CompareTo("TMainForm") != 0)
						{
							if (plugin.DisplayType == DisplayTypes.Model)
							{
								splitContainerForm.Panel2Collapsed = true;
								form.TopLevel = false;
								form.ControlBox = false;
								form.Dock = DockStyle.Fill;
								form.FormBorderStyle = FormBorderStyle.None;
								splitContainerForm.Panel1.Controls.Add(form);
								form.Show();
							}
							else if (plugin.DisplayType == DisplayTypes.Embedded)
							{
								splitContainerForm.Panel2Collapsed = false;
								form.TopLevel = false;
								form.ControlBox = false;
								form.Dock = DockStyle.Fill;
								form.FormBorderStyle = FormBorderStyle.None;
								if (curForm != null)
								{
									curForm = form;
								}
								else
								{
									splitContainerForm.Panel2.Controls.Add(form);
								}
								form.Tag = this;
								form.Show();
							}
							else if (plugin.DisplayType == DisplayTypes.Dialogue && form.ShowDialog() == DialogResult.OK && MessageBox.Show("服务器信息已经被修改完成，是否即刻生效！", "服务器设置", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
							{
								logout();
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Logger.wirte(MsgType.ERROR, ex.Message);
				}
			}
		}

		/// <summary>
		/// Progress callback registered through SetProgressEvent and called on a plugin thread.
		/// ReportProgress raises ProgressChanged on the UI thread, where ProgressCtrl is updated;
		/// the 100 ms sleep spaces out the updates.
		/// </summary>
		private void ShowProgress(string strInfo, int val)
		{
			try
			{
				if (!LoginProgressWorker.CancellationPending)
				{
					Thread.Sleep(100);
					LoginProgressWorker.ReportProgress(val, strInfo);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void treeViewMenu_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
		}

		/// <summary>
		/// Right clicks are ignored. During an agency session the selection is not moved here, so
		/// treeView_AfterSelect can intercept leaving it. Before login, server settings and web
		/// nodes open directly; for other nodes, the first plugin with IsNeedLoad gets the
		/// commitment check and the login dialog, and the loop stops after it.
		/// </summary>
		public void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right)
				{
					return;
				}
				if (!isAgencyLogin)
				{
					treeView.SelectedNode = e.Node;
					treeView.Focus();
				}
				if (!isLogin)
				{
					List<IPlugin> list = (List<IPlugin>)e.Node.Tag;
					if (list == null)
					{
						return;
					}
					if (e.Node.Name.Equals("serverSet") || e.Node.Name.Equals("web"))
					{
						displayPluginForm(list[0]);
					}
					else
					{
						for (int i = 0; i < list.Count; i++)
						{
							if (!list[i].IsNeedLoad)
							{
								continue;
							}
							if (isLogin)
							{
								return;
							}
							bool isDisplayCommit = Tools.StrToBool((string)htConfig["IsDisplayCommit"], false);
							bool firstLogon = Tools.StrToBool((string)htConfig["FirstLogon"], true);
							string commitDay = (string)htConfig["IsDisplayCommitday"];
							if (isDisplayCommit && !firstLogon && !commitDay.Equals(DateTime.Now.Date.ToShortDateString()))
							{
								CommitForm commitForm = new CommitForm();
								commitForm.ShowDialog();
								if (commitForm.DialogResult == DialogResult.No)
								{
									return;
								}
							}
							LoginForm loginForm = new LoginForm(list[i]);
							loginForm.SetFrameLogOut(InvokeFrameLogOut);
							// On a successful login, the plugin is recorded, plugins are
							// re-initialized if the dialog says an update happened, the identity
							// and user nodes are appended, and the clicked node is displayed. A
							// cancelled dialog still triggers reLoad when IsUpdata is set.
							if (loginForm.ShowDialog() == DialogResult.OK)
							{
								curLoginPlugin = list[i];
								isLogin = true;
								if (loginForm.IsUpdata)
								{
									reLoad();
								}
								AddBankNode();
								addAgencyNode();
								addNodeChild();
								treeView.SelectedNode = e.Node;
								treeView.Focus();
								TreeViewEventArgs loginArgs = new TreeViewEventArgs(e.Node);
								treeViewMenu_AfterSelect(this, loginArgs);
							}
							else if (loginForm.IsUpdata)
							{
								reLoad();
							}
							break;
						}
					}
				}
				else
				{
					if (e.Node.Name.Equals("logout"))
					{
						if (MessageBox.Show("您确定要注销所有系统吗？", "程序注销", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
						{
							// Logout order: stop the flashing, collapse Panel2 and trim Panel1,
							// run logout, then reset bfirst and the agency flags so the next login
							// starts from the progress worker again.
							ResetMessageTimer(MessageTreeNode);
							splitContainerForm.Panel2Collapsed = true;
							refreshPanel();
							logout();
							bfirst = true;
							SetAgencyLogOut();
						}
					}
					else if (e.Node.Name.Equals("chgPwd"))
					{
						if (curLoginPlugin != null)
						{
							ChangePW changePW = new ChangePW(curLoginPlugin, false);
							changePW.ShowDialog();
						}
					}
					else if (e.Node.Name.Equals("ChangeSysFrame"))
					{
						// This launch path is used only when the executable two levels up and the
						// FW folder next to it both exist; the process is then started with the
						// shell, from that executable's full directory.
						string exePath = "..\\..\\SysFrame.exe";
						string arguments = "SysFrame.exe";
						if (exePath != null && exePath.Length > 0 && File.Exists(exePath) && Directory.Exists("..\\..\\FW"))
						{
                            ProcessStartInfo processStartInfo = new ProcessStartInfo();
							processStartInfo.FileName = Path.GetFileName(exePath);
							processStartInfo.Arguments = arguments;
							string encryptedId = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.TraderID, "<ID_KEY>");
							string encryptedPassword = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.Password, "<PW_KEY>");
							// With UnifyUserName on, the encrypted trader ID and password follow
							// the executable name as arguments; otherwise the single argument
							// "true" is added.
							bool unifyUserName = Tools.StrToBool((string)htConfig["UnifyUserName"], false);
							if (unifyUserName)
							{
								processStartInfo.Arguments = processStartInfo.Arguments + " " + encryptedId + " " + encryptedPassword;
							}
							else
							{
								processStartInfo.Arguments += " true";
							}
							processStartInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exePath));
							try
							{
                                Process.Start(processStartInfo);
							}
							catch (Win32Exception ex)
							{
								MessageBox.Show("启动做市商系统异常：" + ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								Logger.wirte(MsgType.ERROR, "启动做市商系统异常：" + ex.Message);
							}
							catch (Exception ex)
							{
								MessageBox.Show("启动做市商系统异常：" + ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								Logger.wirte(MsgType.ERROR, "启动做市商系统异常：" + ex.Message);
							}
						}
						else
						{
							// Otherwise the executable is looked up in the parent of the current
							// directory: "C:\a\b" gives "C:\a". Its standard streams are
							// redirected.
							string parentDirectory = Environment.CurrentDirectory.Substring(0, Environment.CurrentDirectory.LastIndexOf("\\"));
                            Process process = new Process();
							process.StartInfo.FileName = parentDirectory + "\\SysFrame.exe";
							process.StartInfo.UseShellExecute = false;
							process.StartInfo.RedirectStandardInput = true;
							process.StartInfo.RedirectStandardOutput = true;
							process.StartInfo.RedirectStandardError = true;
							process.StartInfo.WorkingDirectory = parentDirectory;
							string encryptedId = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.TraderID, "<ID_KEY>");
							string encryptedPassword = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.Password, "<PW_KEY>");
							bool unifyUserName = Tools.StrToBool((string)htConfig["UnifyUserName"], false);
							if (unifyUserName)
							{
								process.StartInfo.Arguments = encryptedId + " " + encryptedPassword;
							}
							else
							{
								process.StartInfo.Arguments = "true";
							}
							process.Start();
						}
					}
					else
					{
						// Opening the message node stops the flashing and restores its text and
						// icon.
						if (e.Node.Name.Equals("message"))
						{
							ResetMessageTimer(e.Node);
						}
						List<IPlugin> list = (List<IPlugin>)e.Node.Tag;
						if (list == null)
						{
							return;
						}
						for (int j = 0; j < list.Count; j++)
						{
							// Plugins that are dialogue or browse types, or an agency plugin
							// before agency login, make a click on the already selected node
							// display it again; the method returns after that single call.
							if ((list[j].DisplayType == DisplayTypes.Dialogue || list[j].DisplayType == DisplayTypes.Browse || (list[j].Name.Equals("AgencyTrade") && !isAgencyLogin)) && treeView.SelectedNode == e.Node)
							{
								TreeViewEventArgs clickArgs = new TreeViewEventArgs(e.Node);
								treeViewMenu_AfterSelect(this, clickArgs);
								return;
							}
						}
					}
					// Every path after login, including the logout, password and switch nodes,
					// ends here. Those nodes carry no Tag, and after a logout isLogin is false, so
					// treeViewMenu_AfterSelect returns without displaying anything.
					TreeViewEventArgs selectArgs = new TreeViewEventArgs(e.Node);
					treeViewMenu_AfterSelect(this, selectArgs);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Does nothing beyond stopping the timer unless a flash has saved the node text. Callers
		/// may therefore pass MessageTreeNode while it is still null, as long as no message has
		/// flashed.
		/// </summary>
		private void ResetMessageTimer(TreeNode treeNode)
		{
			timerMessage.Stop();
			if (MessageTreeNodeText.Trim().Length != 0)
			{
				treeNode.Text = MessageTreeNodeText;
				MessageTreeNodeText = string.Empty;
				treeNode.ImageIndex = ImageIndex;
				notifyIconSysFrame.Icon = base.Icon;
				notifyIconSysFrame.Text = Text;
			}
		}

		/// <summary>
		/// Re-initializes the first plugin of every root node that has a plugin list.
		/// </summary>
		private void reLoad()
		{
			try
			{
				for (int i = 0; i < treeView.Nodes.Count; i++)
				{
					List<IPlugin> list = (List<IPlugin>)treeView.Nodes[i].Tag;
					if (list != null)
					{
						list[0].Initialize();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Closes and rediscovers the plugins from the Plugins folder, and returns any parked
		/// Panel2 form before curForm is cleared. It adds the placeholder node and reloads the node
		/// file on a new thread, then clears the stored credentials and login state.
		/// </summary>
		private void logout()
		{
			try
			{
                Logger.wirte(MsgType.DEBUG, "logout1");
				Global.Plugins.ClosePlugins();
                Logger.wirte(MsgType.DEBUG, "logout2");
                Global.Plugins.FindPlugins(AppDomain.CurrentDomain.BaseDirectory + "\\Plugins");
                Logger.wirte(MsgType.DEBUG, "logout3");
                renewPanel2();
                Logger.wirte(MsgType.DEBUG, "logout4");
                curForm = null;
				treeView.ShowNodeToolTips = true;
                Logger.wirte(MsgType.DEBUG, "logout5");

                treeView.Nodes.Add(new TreeNode("正在载入.."));
				ThreadStartAddNodes threadStartAddNodes = new ThreadStartAddNodes(treeView.Nodes, "nodes.xml");
                Logger.wirte(MsgType.DEBUG, "logout6");
                new Thread(threadStartAddNodes.LoadNode).Start();
                Logger.wirte(MsgType.DEBUG, "logout7");
                isLogin = false;
				Global.Plugins.SysLogonInfo.RegisterWord = string.Empty;
				Global.Plugins.SysLogonInfo.Password = string.Empty;
				Global.Plugins.SysLogonInfo.TraderID = string.Empty;
				Global.Plugins.SysLogonInfo.VersionInfo = string.Empty;
				VersionInfo = string.Empty;
				curLoginPlugin = null;
                Logger.wirte(MsgType.DEBUG, "logout8");
                splitContainerForm.Panel1.Controls.Clear();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Identity type "0" gets the static bank node and type "1" the static agency node; both
		/// nodes are built outside this class.
		/// </summary>
		private void AddBankNode()
		{
			try
			{
				if (Global.Plugins.IdentityType == "0")
				{
					treeView.Nodes.Add(BankTreeNode);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void addAgencyNode()
		{
			try
			{
				if (AgencyTreeNode != null && Global.Plugins.IdentityType == "1")
				{
					treeView.Nodes.Add(AgencyTreeNode);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Builds the user node with logout, change password and switch system children.
		/// treeView_NodeMouseClick dispatches on these Name values, so renaming a node changes what
		/// a click does.
		/// </summary>
		private void addNodeChild()
		{
			try
			{
				TreeNode userNode = new TreeNode();
				userNode.Name = "userFunction";
				userNode.ToolTipText = Global.Plugins.SysLogonInfo.TraderID + "功能树";
				userNode.Text = Global.Plugins.SysLogonInfo.TraderID + "欢迎您";
				userNode.ImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_hy.bmp");
				userNode.SelectedImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_hy.bmp");
                TreeNode logoutNode = new TreeNode();
				logoutNode.Name = "logout";
				logoutNode.ToolTipText = "注销所有系统";
				logoutNode.Text = "注销";
				logoutNode.ImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_zx.bmp");
				logoutNode.SelectedImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_zx.bmp");
                TreeNode chgPwdNode = new TreeNode();
				chgPwdNode.Name = "chgPwd";
				chgPwdNode.ToolTipText = "修改密码";
				chgPwdNode.Text = "修改密码";
				chgPwdNode.ImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_xgmm.bmp");
				chgPwdNode.SelectedImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_xgmm.bmp");
				userNode.Nodes.Add(logoutNode);
				userNode.Nodes.Add(chgPwdNode);
                TreeNode changeSysFrameNode = new TreeNode();
				changeSysFrameNode.Name = "ChangeSysFrame";
				changeSysFrameNode.ToolTipText = "切换系统";
				changeSysFrameNode.Text = "切换系统";
				changeSysFrameNode.ImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_jygl.bmp");
				changeSysFrameNode.SelectedImageIndex = ThreadStartAddNodes.CreateDeptImageList(treeView.ImageList, "images/t_jygl.bmp");
				userNode.Nodes.Add(changeSysFrameNode);
				userNode.Expand();
				treeView.Nodes.Add(userNode);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Arrow keys go to the form embedded in Panel1: the control at index 0, or at index 1 when
		/// ProgressCtrl is first. When that form has focus, the key is passed to its public KDown
		/// by reflection if its type name matches, and then consumed. A control that is not a Form
		/// makes the cast throw, and the key is reported as unhandled.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			try
			{
				switch (keyData)
				{
				case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
					if (splitContainerForm.Panel1.Controls.Count <= 0)
					{
						break;
					}
					Form form;
					if (splitContainerForm.Panel1.Controls[0].Name.CompareTo("ProgressCtrl") == 0)
					{
						if (splitContainerForm.Panel1.Controls.Count < 2)
						{
							break;
						}
						form = (Form)splitContainerForm.Panel1.Controls[1];
					}
					else
					{
						form = (Form)splitContainerForm.Panel1.Controls[0];
					}
					if (!form.Focused)
					{
						return base.ProcessCmdKey(ref msg, keyData);
					}
					Type formType = form.GetType();
					if (formType.Name.Equals("HQClientForm"))
					{
						KeyEventArgs keyEventArgs = new KeyEventArgs(keyData);
						formType.InvokeMember("KDown", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.Public, null, form, new object[] { keyEventArgs });
					}
					break;
				default:
					return base.ProcessCmdKey(ref msg, keyData);
				}
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Handles a "LockTradeForm" request only when the splitter is not already fixed. The
		/// Panel2 form is parked in curForm, Panel2's extent is saved, and Panel2 shrinks to a 10
		/// px strip: with Height 603 and SplitterDistance 323, panel2Width becomes 280 and the
		/// distance becomes 593.
		/// </summary>
		private void Plugins_PluginCommunicateInfoEvent(object sender, PluginCommunicateInfoEventArgs e)
		{
			try
			{
				if (e.PluginCommunicateInfo.InfoType == PluginInfoType.FormOptions && e.PluginCommunicateInfo.InfoName.Equals("LockTradeForm") && !splitContainerForm.IsSplitterFixed)
				{
					if (splitContainerForm.Panel2.Controls.Count > 0)
					{
						curForm = (Form)splitContainerForm.Panel2.Controls[0];
						splitContainerForm.Panel2.Controls.Clear();
					}
					panel2Width = splitContainerForm.Height - splitContainerForm.SplitterDistance;
					splitContainerForm.IsSplitterFixed = true;
					splitContainerForm.SplitterDistance = splitContainerForm.Height - 10;
					splitContainerForm.SplitterWidth = 1;
					splitContainerForm.BorderStyle = BorderStyle.FixedSingle;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		private void splitContainerForm_Panel2_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A click inside the painted outline restores Panel2; clicks outside it are ignored.
		/// </summary>
		private void splitContainerForm_Panel2_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				if (PointInFences(new Point(e.X, e.Y), pt))
				{
					renewPanel2();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Acts only when the lock has fixed the splitter. It restores the distance as Height minus
		/// the saved extent (603 - 280 = 323) and falls back to a third of the height when the
		/// saved extent is not smaller than the current height. The parked form is then added back.
		/// </summary>
		private void renewPanel2()
		{
			try
			{
				if (splitContainerForm.IsSplitterFixed)
				{
					splitContainerForm.IsSplitterFixed = false;
					if (splitContainerForm.Height > panel2Width)
					{
						splitContainerForm.SplitterDistance = splitContainerForm.Height - panel2Width;
					}
					else
					{
						splitContainerForm.SplitterDistance = splitContainerForm.Height / 3;
					}
					splitContainerForm.SplitterWidth = 2;
					splitContainerForm.BorderStyle = BorderStyle.Fixed3D;
					if (curForm != null)
					{
						splitContainerForm.Panel2.Controls.Add(curForm);
						curForm = null;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Even-odd ray casting. Each edge i to next (the last wraps to 0) is counted when it is
		/// not horizontal, straddles the point's Y on a half-open interval, and crosses Y to the
		/// right of the point; integer division truncates the crossing X. For square
		/// (0,0),(10,0),(10,10),(0,10) and point (5,5), only the x=10 edge counts, which gives one
		/// crossing, so the point is inside.
		/// </summary>
		private bool PointInFences(Point pnt1, Point[] fencePnts)
		{
			int next = 0;
			int crossCount = 0;
			try
			{
				for (int i = 0; i < fencePnts.Length; i++)
				{
					next = ((i != fencePnts.Length - 1) ? (next + 1) : 0);
					if (fencePnts[i].Y != fencePnts[next].Y && (pnt1.Y >= fencePnts[i].Y && pnt1.Y < fencePnts[next].Y || pnt1.Y >= fencePnts[next].Y && pnt1.Y < fencePnts[i].Y) && pnt1.X < (fencePnts[next].X - fencePnts[i].X) * (pnt1.Y - fencePnts[i].Y) / (fencePnts[next].Y - fencePnts[i].Y) + fencePnts[i].X)
					{
						crossCount++;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
				return crossCount % 2 > 0;
			}
			if (crossCount % 2 > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Draws only while a form is parked and the splitter is fixed. The outline is the panel
		/// with 3 px chamfered top corners. The icon and title are centred: titleWidth is the text
		/// width plus 32, so a 675 px panel and a 200 px text give 232 and left = 221.
		/// </summary>
		private void splitContainerForm_Panel2_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if (curForm == null || !splitContainerForm.IsSplitterFixed)
				{
					return;
				}
				Graphics graphics = e.Graphics;
				Font font = new Font("宋体", 13f, FontStyle.Bold);
				SolidBrush solidBrush = new SolidBrush(Color.Brown);
				Icon icon = curForm.Icon;
				string title = curForm.Text;
				int height = splitContainerForm.Panel2.Height;
				int titleWidth = (int)graphics.MeasureString(title, font).Width + 16 + 16;
				int width = splitContainerForm.Panel2.Width;
				int left = (splitContainerForm.Panel2.Width - titleWidth) / 2;
				pt[0] = new Point(0, height);
				pt[1] = new Point(0, 3);
				pt[2] = new Point(3, 0);
				pt[3] = new Point(width - 3, 0);
				pt[4] = new Point(width, 3);
				pt[5] = new Point(width, height);
				pt[6] = new Point(0, height);
				graphics.FillPolygon(SystemBrushes.ButtonHighlight, pt);
				graphics.DrawIcon(icon, new Rectangle(left + 4, 2, 20, 20));
				graphics.DrawString(title, font, solidBrush, left + 24 + 4, 3f);
				solidBrush.Dispose();
				font.Dispose();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// A WM_COPYDATA message is answered with 1 when logged in and the copied string equals the
		/// current trader ID, and with 0 otherwise, so a sender can tell whether this window has
		/// that trader logged in. Other messages go to the default handling.
		/// </summary>
		protected override void DefWndProc(ref Message m)
		{
			try
			{
				if (m.Msg == WinSendMessage.WM_COPYDATA)
				{
					CopyDataStruct copyDataStruct = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
					if (isLogin && Global.Plugins.SysLogonInfo.TraderID.Equals(copyDataStruct.str))
					{
						m.Result = (IntPtr)1;
					}
					else
					{
						m.Result = (IntPtr)0;
					}
				}
				else
				{
					base.DefWndProc(ref m);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// KeyPreview set in InitializeComponent makes the form see these keys first. Alt+D hides
		/// the tree and maximizes within the working area, Alt+X shows the tree and restores
		/// Normal, and Alt+Z toggles the tree.
		/// </summary>
		private void Frame_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Alt && e.KeyCode == Keys.D)
				{
					splitContainer1.Panel1Collapsed = true;
					lbMinTreeView.Image = Resources.right;
					MaximumSize = new Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
					base.WindowState = FormWindowState.Maximized;
				}
				else if (e.Alt && e.KeyCode == Keys.X)
				{
					splitContainer1.Panel1Collapsed = false;
					lbMinTreeView.Image = Resources.left;
					base.WindowState = FormWindowState.Normal;
				}
				else if (e.Alt && e.KeyCode == Keys.Z)
				{
					if (splitContainer1.Panel1Collapsed)
					{
						splitContainer1.Panel1Collapsed = false;
						lbMinTreeView.Image = Resources.left;
					}
					else
					{
						splitContainer1.Panel1Collapsed = true;
						lbMinTreeView.Image = Resources.right;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Logout callback given to LoginForm; unlike LogOutInvoke, it neither stops the message
		/// flashing nor resets the agency flags.
		/// </summary>
		private void InvokeFrameLogOut()
		{
			try
			{
				splitContainerForm.Panel2Collapsed = true;
				refreshPanel();
				logout();
				bfirst = true;
			}
			catch (Exception ex)
			{
				Logger.wirte(ex);
			}
		}

		/// <summary>
		/// Runs on a worker thread. It only copies the argument into e.Result, so
		/// RunWorkerCompleted receives the same pair, and registers this frame's callbacks on the
		/// plugin.
		/// </summary>
		private void LoginProgressWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				FormandPlugin formandPlugin = (FormandPlugin)(e.Result = e.Argument);
				formandPlugin.plugin.SetProgressEvent(ShowProgress);
				formandPlugin.plugin.SetMessageEvent(SystemMessage);
				formandPlugin.plugin.SetLogoutEvent(LogOutUser);
				formandPlugin.plugin.SetLockTree(SetTreeLock);
				formandPlugin.plugin.SetAgencyLogoutEvent(SetAgencyLogOut);
				formandPlugin.plugin.SetReLoad(ReLoading);
				formandPlugin.plugin.SetPlayMessage(NewMessagePlay);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		public event ReLoadHanlder ReLoad;

		/// <summary>
		/// Tells the user that the trading day changed and then runs the same logout sequence as
		/// the logout node.
		/// </summary>
		private void InvokeReloading()
		{
			try
			{
				MessageBox.Show("交易日变更需重新登录，点击确定后注销！", "注销提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				splitContainerForm.Panel2Collapsed = true;
				refreshPanel();
				logout();
				bfirst = true;
				SetAgencyLogOut();
			}
			catch (Exception ex)
			{
				Logger.wirte(ex);
			}
		}

		private void ThreadReloading(object obj)
		{
			try
			{
				ReLoadHanlder method = InvokeReloading;
				if (method != null)
				{
					Thread.Sleep(100);
					Invoke(method);
				}
			}
			catch (Exception ex)
			{
				Logger.wirte(ex);
			}
		}

		/// <summary>
		/// Reload callback registered through SetReLoad. Queuing to the thread pool lets the
		/// plugin's call return at once, and the pool thread waits 100 ms before Invoking the
		/// logout on the UI thread.
		/// </summary>
		private void ReLoading()
		{
			ThreadPool.QueueUserWorkItem(ThreadReloading);
		}

		private void LoginProgressWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressCtrl.SetProgressCtrlInfo(e.UserState.ToString(), e.ProgressPercentage);
		}

		/// <summary>
		/// Logout callback registered through SetLogoutEvent; like ReLoading, it moves the work
		/// onto the UI thread through a pool thread.
		/// </summary>
		private void LogOutUser()
		{
			ThreadPool.QueueUserWorkItem(LogOutThread);
		}

		private void LogOutThread(object obj)
		{
			Invoke(new InvokerefreshPanel(LogOutInvoke));
		}

		/// <summary>
		/// Same sequence as the logout node after confirmation, with debug log markers between the
		/// steps.
		/// </summary>
		private void LogOutInvoke()
		{
			try
			{
				ResetMessageTimer(MessageTreeNode);
                Logger.wirte(MsgType.DEBUG, "注销1");
				splitContainerForm.Panel2Collapsed = true;
				refreshPanel();
                Logger.wirte(MsgType.DEBUG, "注销2");
                logout();
                Logger.wirte(MsgType.DEBUG, "注销3");
                bfirst = true;
				SetAgencyLogOut();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// Hides the progress bar and shows the last-login popup except for the agency plugin. The
		/// form is embedded in Panel1 only when the plugin's display type is Model.
		/// </summary>
		private void LoginProgressWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				Form form = ((FormandPlugin)e.Result).form;
				IPlugin plugin = ((FormandPlugin)e.Result).plugin;
				ProgressCtrl.SetProgressCtrlInfo("加载完成", 100);
				ProgressCtrl.Visible = false;
				LogonInfo sysLogonInfo = Global.Plugins.SysLogonInfo;
				bool isDisplayLastIP = Tools.StrToBool((string)htConfig["IsDisplayLastIP"], true);
				if (!plugin.Name.Equals("AgencyTrade") && sysLogonInfo.LastTime != null && sysLogonInfo.LastTime.Length > 0 && isDisplayLastIP)
				{
					Image infoImage = (Image)Global.Plugins.SysResourceManager.GetObject("TradeImg_InfoPic");
					Image closeImage = (Image)Global.Plugins.SysResourceManager.GetObject("TradeImg_InfoClose");
					if (infoImage != null && closeImage != null)
					{
						System.Drawing.Bitmap infoBitmap = new System.Drawing.Bitmap(infoImage);
						System.Drawing.Bitmap closeBitmap = new System.Drawing.Bitmap(closeImage);
						TaskbarNotifier taskbarNotifier = new TaskbarNotifier();
						taskbarNotifier.SetBackgroundBitmap(infoBitmap, Color.FromArgb(0, 0, 255));
						taskbarNotifier.SetCloseBitmap(closeBitmap, Color.FromArgb(0, 0, 255), new Point(180, 0));
						taskbarNotifier.TitleRectangle = new Rectangle(25, 0, 85, 22);
						taskbarNotifier.ContentRectangle = new Rectangle(30, 30, 150, 52);
						taskbarNotifier.AutoHide = true;
						taskbarNotifier.Show("登录提醒", "上次登录时间：" + sysLogonInfo.LastTime.ToString() + "\r\n上次登录IP：" + sysLogonInfo.LastIP.ToString(), 500, 5000, 500);
						Focus();
					}
				}
				if (form != null && plugin.DisplayType == DisplayTypes.Model)
				{
					splitContainerForm.Panel2Collapsed = true;
					form.TopLevel = false;
					form.ControlBox = false;
					form.Dock = DockStyle.Fill;
					form.FormBorderStyle = FormBorderStyle.None;
					splitContainerForm.Panel1.Controls.Add(form);
					form.Show();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Logger.wirte(MsgType.ERROR, ex.Message);
			}
		}

		/// <summary>
		/// When maximized, the window is moved to the work area's top-left if that corner is not at
		/// the screen origin, for example a work area with Top = 40. Minimized is never stored, so
		/// _WindowState keeps the last Normal or Maximized state. The system-menu Close item is
		/// enabled again in every state.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
            IntPtr systemMenu;
            if (base.WindowState == FormWindowState.Maximized)
			{
				systemMenu = GetSystemMenu(base.Handle, bRevert: false);
                Rectangle rc = default(Rectangle);
				SystemParametersInfo(SPI_GETWORKAREA, 0, ref rc, 0);
				if (rc.Top > 0 || rc.Left > 0)
				{
					MoveWindow(base.Handle.ToInt32(), rc.Left, rc.Top, base.Width, base.Height, 1);
				}
				if (systemMenu != IntPtr.Zero)
				{
					EnableMenuItem(systemMenu, SC_CLOSE, MF_ENABLED);
				}
				_WindowState = FormWindowState.Maximized;
			}
			else
			{
				if (base.WindowState == FormWindowState.Normal)
				{
					_WindowState = FormWindowState.Normal;
				}
				systemMenu = GetSystemMenu(base.Handle, bRevert: false);
				if (systemMenu != IntPtr.Zero)
				{
					EnableMenuItem(systemMenu, SC_CLOSE, MF_ENABLED);
				}
			}
			base.OnResize(e);
		}

		/// <summary>
		/// This handler is wired to the tree's AfterSelect event and acts only when an agency
		/// session is active and a non-agency node with plugins was selected. When unlocked,
		/// confirming closes the agency form, resets the agency flags and shows the new node;
		/// cancelling reselects the agency node. When locked, the user is told to log in again and
		/// the agency session is closed the same way.
		/// </summary>
		private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			List<IPlugin> list = (List<IPlugin>)e.Node.Tag;
			if (list == null || list.Count <= 0 || list[0].Name.Equals("AgencyTrade") || !isAgencyLogin)
			{
				return;
			}
			if (!IsScreenLock)
			{
				DialogResult result = MessageBox.Show("您确定要离开电话下单并注销当前客户吗？", "电话下单注销", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
				if (result == DialogResult.OK)
				{
					foreach (TreeNode node in treeView.Nodes)
					{
						List<IPlugin> nodePlugins = (List<IPlugin>)node.Tag;
						if (nodePlugins != null && nodePlugins.Count > 0 && nodePlugins[0].Name.CompareTo("AgencyTrade") == 0)
						{
							nodePlugins[0].CloseForm();
							SetAgencyLogOut();
							for (int i = 0; i < list.Count; i++)
							{
								displayPluginForm(list[i]);
							}
							refreshPanel();
						}
					}
				}
				else
				{
					foreach (TreeNode node in treeView.Nodes)
					{
						List<IPlugin> nodePlugins = (List<IPlugin>)node.Tag;
						if (nodePlugins != null && nodePlugins.Count > 0 && nodePlugins[0].Name.CompareTo("AgencyTrade") == 0)
						{
							treeView.SelectedNode = node;
							treeView.Focus();
							break;
						}
					}
				}
			}
			else if (MessageBox.Show("程序已锁定，如继续操作电话下单，请重新登录！", "电话下单", MessageBoxButtons.OK, MessageBoxIcon.Asterisk) == DialogResult.OK)
			{
				foreach (TreeNode node in treeView.Nodes)
				{
					List<IPlugin> nodePlugins = (List<IPlugin>)node.Tag;
					if (nodePlugins != null && nodePlugins.Count > 0 && nodePlugins[0].Name.CompareTo("AgencyTrade") == 0)
					{
						nodePlugins[0].CloseForm();
						SetAgencyLogOut();
						for (int j = 0; j < list.Count; j++)
						{
							displayPluginForm(list[j]);
						}
						refreshPanel();
					}
				}
			}
			AfterSelect = false;
		}

		/// <summary>
		/// While a message is flashing, Open goes straight to the message node; otherwise it
		/// restores the window from the tray.
		/// </summary>
		private void OPenToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (timerMessage.Enabled)
			{
				SystemMessage(this, EventArgs.Empty);
				return;
			}
			if (base.WindowState == FormWindowState.Minimized)
			{
				base.WindowState = _WindowState;
			}
			else if (base.WindowState == FormWindowState.Maximized)
			{
				base.WindowState = FormWindowState.Maximized;
			}
			base.TopMost = true;
			base.TopMost = false;
		}

		private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void notifyIconSysFrame_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			OPenToolStripMenuItem_Click(this, EventArgs.Empty);
		}

		/// <summary>
		/// Same launch logic as the switch-system node, but errors are only logged. The button is
		/// hidden in InitializeComponent.
		/// </summary>
		private void btnExchange_Click(object sender, EventArgs e)
		{
			string exePath = "..\\..\\SysFrame.exe";
			string arguments = "SysFrame.exe";
			if (exePath != null && exePath.Length > 0 && File.Exists(exePath) && Directory.Exists("..\\..\\FW"))
			{
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
				processStartInfo.FileName = Path.GetFileName(exePath);
				processStartInfo.Arguments = arguments;
				string encryptedId = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.TraderID, "<ID_KEY>");
				string encryptedPassword = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.Password, "<PW_KEY>");
				bool unifyUserName = Tools.StrToBool((string)htConfig["UnifyUserName"], false);
				if (unifyUserName)
				{
					processStartInfo.Arguments = processStartInfo.Arguments + " " + encryptedId + " " + encryptedPassword;
				}
				else
				{
					processStartInfo.Arguments += " true";
				}
				processStartInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exePath));
				try
				{
                    Process.Start(processStartInfo);
				}
				catch (Win32Exception ex)
				{
					Logger.wirte(MsgType.ERROR, "启动做市商系统异常：" + ex.Message);
				}
				catch (Exception ex)
				{
					Logger.wirte(MsgType.ERROR, "启动做市商系统异常：" + ex.Message);
				}
			}
			else
			{
				string parentDirectory = Environment.CurrentDirectory.Substring(0, Environment.CurrentDirectory.LastIndexOf("\\"));
                Process process = new Process();
				process.StartInfo.FileName = parentDirectory + "\\SysFrame.exe";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardInput = true;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;
				process.StartInfo.WorkingDirectory = parentDirectory;
				string encryptedId = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.TraderID, "<ID_KEY>");
				string encryptedPassword = EncryptDESString.EncryptDES(Global.Plugins.SysLogonInfo.Password, "<PW_KEY>");
				bool unifyUserName = Tools.StrToBool((string)htConfig["UnifyUserName"], false);
				if (unifyUserName)
				{
					process.StartInfo.Arguments = encryptedId + " " + encryptedPassword;
				}
				else
				{
					process.StartInfo.Arguments = "true";
				}
				process.Start();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: the tree in splitContainer1's left panel, and splitContainerForm
		/// inside splitContainerMain, with Panel2 collapsed at start. The tree's AfterSelect is
		/// wired to treeView_AfterSelect, not to treeViewMenu_AfterSelect. ProgressCtrl is created
		/// here but is only added to a panel by displayPluginForm.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Frame));
			splitContainerMain = new System.Windows.Forms.SplitContainer();
			lbMinTreeView = new System.Windows.Forms.Label();
			splitContainerForm = new CustomSplitContainer();
			ProgressCtrl = new TradePlugin.ProgressControl();
			splitContainer1 = new System.Windows.Forms.SplitContainer();
			treeView = new TreeViewEx();
			zcjsPanel = new System.Windows.Forms.Panel();
			zcjsLabel = new System.Windows.Forms.Label();
			zcjsTimer = new System.Windows.Forms.Timer(components);
			LoginProgressWorker = new System.ComponentModel.BackgroundWorker();
			notifyIconSysFrame = new System.Windows.Forms.NotifyIcon(components);
			notifyIconSysFrameMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
			OPenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			ExitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			btnExchange = new System.Windows.Forms.Button();
			splitContainerMain.Panel1.SuspendLayout();
			splitContainerMain.Panel2.SuspendLayout();
			splitContainerMain.SuspendLayout();
			splitContainerForm.SuspendLayout();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			zcjsPanel.SuspendLayout();
			notifyIconSysFrameMenuStrip.SuspendLayout();
			SuspendLayout();
			splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			splitContainerMain.IsSplitterFixed = true;
			splitContainerMain.Location = new System.Drawing.Point(0, 0);
			splitContainerMain.Margin = new System.Windows.Forms.Padding(0);
			splitContainerMain.Name = "splitContainerMain";
			splitContainerMain.Panel1.BackColor = System.Drawing.Color.Transparent;
			splitContainerMain.Panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			splitContainerMain.Panel1.Controls.Add(lbMinTreeView);
			splitContainerMain.Panel1.Resize += new System.EventHandler(splitContainerMain_Panel1_Resize);
			splitContainerMain.Panel1MinSize = 0;
			splitContainerMain.Panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			splitContainerMain.Panel2.Controls.Add(splitContainerForm);
			splitContainerMain.Size = new System.Drawing.Size(682, 603);
			splitContainerMain.SplitterDistance = 6;
			splitContainerMain.SplitterWidth = 1;
			splitContainerMain.TabIndex = 1;
			lbMinTreeView.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
			lbMinTreeView.Image = SysFrame.Properties.Resources.left;
			lbMinTreeView.Location = new System.Drawing.Point(1, 208);
			lbMinTreeView.Name = "lbMinTreeView";
			lbMinTreeView.Size = new System.Drawing.Size(6, 200);
			lbMinTreeView.TabIndex = 2;
			lbMinTreeView.Click += new System.EventHandler(lbMinTreeView_Click);
			lbMinTreeView.MouseEnter += new System.EventHandler(lbMinTreeView_MouseEnter);
			lbMinTreeView.MouseLeave += new System.EventHandler(lbMinTreeView_MouseLeave);
			splitContainerForm.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			splitContainerForm.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainerForm.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			splitContainerForm.Location = new System.Drawing.Point(0, 0);
			splitContainerForm.Name = "splitContainerForm";
			splitContainerForm.Orientation = System.Windows.Forms.Orientation.Horizontal;
			splitContainerForm.Panel1.BackColor = System.Drawing.SystemColors.Control;
			splitContainerForm.Panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			splitContainerForm.Panel2.Click += new System.EventHandler(splitContainerForm_Panel2_Click);
			splitContainerForm.Panel2.Paint += new System.Windows.Forms.PaintEventHandler(splitContainerForm_Panel2_Paint);
			splitContainerForm.Panel2.MouseClick += new System.Windows.Forms.MouseEventHandler(splitContainerForm_Panel2_MouseClick);
			splitContainerForm.Panel2Collapsed = true;
			splitContainerForm.Size = new System.Drawing.Size(675, 603);
			splitContainerForm.SplitterDistance = 323;
			splitContainerForm.SplitterWidth = 2;
			splitContainerForm.TabIndex = 0;
			ProgressCtrl.BackColor = System.Drawing.Color.Transparent;
			ProgressCtrl.Dock = System.Windows.Forms.DockStyle.Bottom;
			ProgressCtrl.Location = new System.Drawing.Point(0, 565);
			ProgressCtrl.Name = "ProgressCtrl";
			ProgressCtrl.Size = new System.Drawing.Size(651, 34);
			ProgressCtrl.TabIndex = 0;
			ProgressCtrl.Visible = false;
			splitContainer1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right | (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
			splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			splitContainer1.Location = new System.Drawing.Point(9, 28);
			splitContainer1.Margin = new System.Windows.Forms.Padding(0);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Panel1.Controls.Add(treeView);
			splitContainer1.Panel2.BackColor = System.Drawing.Color.Transparent;
			splitContainer1.Panel2.Controls.Add(splitContainerMain);
			splitContainer1.Size = new System.Drawing.Size(864, 603);
			splitContainer1.SplitterDistance = 180;
			splitContainer1.SplitterWidth = 2;
			splitContainer1.TabIndex = 1;
			treeView.BackColor = System.Drawing.Color.SteelBlue;
			treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			treeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			treeView.Font = new System.Drawing.Font("宋体", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			treeView.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
			treeView.Indent = 14;
			treeView.ItemHeight = 25;
			treeView.LineColor = System.Drawing.Color.White;
			treeView.Location = new System.Drawing.Point(0, 0);
			treeView.Name = "treeView";
			treeView.ShowNodeToolTips = true;
			treeView.Size = new System.Drawing.Size(180, 603);
			treeView.TabIndex = 3;
			treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(treeView_BeforeSelect);
			treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(treeView_AfterSelect);
			treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(treeView_NodeMouseClick);
			treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(treeViewMenu_NodeMouseDoubleClick);
			zcjsPanel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Left);
			zcjsPanel.BackColor = System.Drawing.SystemColors.ControlText;
			zcjsPanel.Controls.Add(zcjsLabel);
			zcjsPanel.ForeColor = System.Drawing.Color.Blue;
			zcjsPanel.Location = new System.Drawing.Point(7, 610);
			zcjsPanel.Name = "zcjsPanel";
			zcjsPanel.Size = new System.Drawing.Size(866, 24);
			zcjsPanel.TabIndex = 7;
			zcjsPanel.Visible = false;
			zcjsLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right | (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
			zcjsLabel.AutoSize = true;
			zcjsLabel.ForeColor = System.Drawing.Color.Lime;
			zcjsLabel.Location = new System.Drawing.Point(783, 6);
			zcjsLabel.Name = "zcjsLabel";
			zcjsLabel.Size = new System.Drawing.Size(0, 14);
			zcjsLabel.TabIndex = 0;
			LoginProgressWorker.WorkerReportsProgress = true;
			LoginProgressWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(LoginProgressWorker_DoWork);
			LoginProgressWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(LoginProgressWorker_ProgressChanged);
			LoginProgressWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(LoginProgressWorker_RunWorkerCompleted);
			notifyIconSysFrame.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			notifyIconSysFrame.ContextMenuStrip = notifyIconSysFrameMenuStrip;
			notifyIconSysFrame.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("notifyIconSysFrame.Icon");
			notifyIconSysFrame.Text = "notifyIcon1";
			notifyIconSysFrame.Visible = true;
			notifyIconSysFrame.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifyIconSysFrame_MouseDoubleClick);
			notifyIconSysFrameMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { OPenToolStripMenuItem, toolStripSeparator1, ExitToolStripMenuItem });
			notifyIconSysFrameMenuStrip.Name = "notifyIconSysFrameMenuStrip";
			notifyIconSysFrameMenuStrip.Size = new System.Drawing.Size(95, 54);
			OPenToolStripMenuItem.Name = "OPenToolStripMenuItem";
			OPenToolStripMenuItem.Size = new System.Drawing.Size(94, 22);
			OPenToolStripMenuItem.Text = "打开";
			OPenToolStripMenuItem.Click += new System.EventHandler(OPenToolStripMenuItem_Click);
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(91, 6);
			ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
			ExitToolStripMenuItem.Size = new System.Drawing.Size(94, 22);
			ExitToolStripMenuItem.Text = "退出";
			ExitToolStripMenuItem.Click += new System.EventHandler(ExitToolStripMenuItem_Click);
			btnExchange.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			btnExchange.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			btnExchange.Font = new System.Drawing.Font("宋体", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			btnExchange.Location = new System.Drawing.Point(700, 2);
			btnExchange.Name = "btnExchange";
			btnExchange.Size = new System.Drawing.Size(75, 20);
			btnExchange.TabIndex = 10;
			btnExchange.Text = "切换系统";
			btnExchange.UseVisualStyleBackColor = true;
			btnExchange.Visible = false;
			btnExchange.Click += new System.EventHandler(btnExchange_Click);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			base.ClientSize = new System.Drawing.Size(880, 640);
			base.ControlBox = false;
			base.Controls.Add(btnExchange);
			base.Controls.Add(splitContainer1);
			base.Controls.Add(zcjsPanel);
			Font = new System.Drawing.Font("宋体", 10f);
			base.KeyPreview = true;
			base.Name = "Frame";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "Frame";
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(Frame_FormClosing);
			base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(Frame_FormClosed);
			base.Load += new System.EventHandler(Frame_Load);
			base.Shown += new System.EventHandler(Frame_Shown);
			KeyDown += new System.Windows.Forms.KeyEventHandler(Frame_KeyDown);
			base.Controls.SetChildIndex(zcjsPanel, 0);
			base.Controls.SetChildIndex(splitContainer1, 0);
			base.Controls.SetChildIndex(btnExchange, 0);
			splitContainerMain.Panel1.ResumeLayout(false);
			splitContainerMain.Panel2.ResumeLayout(false);
			splitContainerMain.ResumeLayout(false);
			splitContainerForm.ResumeLayout(false);
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			splitContainer1.ResumeLayout(false);
			zcjsPanel.ResumeLayout(false);
			zcjsPanel.PerformLayout();
			notifyIconSysFrameMenuStrip.ResumeLayout(false);
			ResumeLayout(performLayout: false);
			PerformLayout();
		}
	}
}
