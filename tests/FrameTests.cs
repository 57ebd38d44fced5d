/*
 * UI tests that drive the real program through App. Each test starts a run, logs in with LoginAs,
 * and then acts as a user would: it clicks tree nodes, plugin buttons or menu items by posting to
 * the frame's thread, and leaves message boxes to the watcher's Answer rules. Each test waits on
 * visible state before asserting: plugin forms in the split panels, node texts, the isLogin and
 * isAgencyLogin flags, or answered message texts. Global.Plugins, the working folder and PATH are
 * shared process state, so tests rely on App's non-parallel setting and on Dispose restoring files
 * and Systems keys.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using PluginInterface;
using SysFrame.util;
using Xunit;
using static SysFrame.Tests.App;

namespace SysFrame.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Reads the private field by reflection without switching threads; callers that read its
        /// properties wrap the call in On.
        /// </summary>
        private static SplitContainer Split(Frame frame)
        {
            return Get<SplitContainer>(frame, "splitContainerForm");
        }

        private static void Logout(App app, Frame frame)
        {
            // Registered before the click, because the watcher looks up its rules as soon as the
            // box appears; When puts it ahead of older rules.
            app.Answer("您确定要注销所有系统吗？", DialogResult.OK);
            ClickNode(frame, "logout");
            // The logout counts as done only when all three hold: the flag is cleared, the user
            // node is gone and the trading node is back.
            WaitUntil(() => !frame.isLogin && Node(frame, "userFunction") == null && Node(frame, "timebargin") != null);
        }

        /// <summary>After a logout: a click on the trading node opens its login dialog.</summary>
        private static LoginForm OpenLoginDialog(Frame frame)
        {
            ClickNode(frame, "timebargin");
            // The l.Modal filter tells this dialog apart from the program's first login window,
            // which is not shown modally.
            return Wait<LoginForm>(l => l.Modal);
        }

        [Fact]
        public void NodesShowTheirFormsByDisplayTypeAndArrowsGoToQuotes()
        {
            using (App app = new App().Start())
            {
                // LoginAs returns only once the TMainForm plugin form is visible, so the tree
                // already holds its logged-in nodes here.
                Frame frame = LoginAs("1001", "abc12345");
                // Painting the tree leaves no picture behind.
                On(frame, () => frame.treeView.Refresh());
                // Folder is the output folder; painting the tree must leave no .jpg file there.
                Assert.Empty(Directory.GetFiles(Folder, "*.jpg"));
                ClickNode(frame, "hq");
                WaitUntil(() => PluginForm(frame, "HQClientForm") != null);
                Form quotes = PluginForm(frame, "HQClientForm");
                // Runs on the frame's thread because ProcessCmdKey and the text check touch
                // controls; an empty Message is enough because only the key is read.
                On(frame, () =>
                {
                    quotes.Focus();
                    Message msg = new Message();
                    Assert.True((bool)Call(frame, "ProcessCmdKey", msg, Keys.Down));
                    // The quotes form's first control echoes the key it was sent, which proves the
                    // frame forwarded Down to it.
                    Assert.Equal("按键：Down", quotes.Controls[0].Text);
                });

                ClickNode(frame, "message");
                WaitUntil(() => PluginForm(frame, "MessageForm") != null);
                // Opening the message form must also expand the lower panel and host the form
                // there.
                Assert.False(On(frame, () => Split(frame).Panel2Collapsed));
                Assert.Same(PluginForm(frame, "MessageForm").Parent, On(frame, () => Split(frame).Panel2));

                ClickNode(frame, "serverSet");
                // While a user is logged in, the server settings refuse to open and show this
                // message instead.
                app.WaitMessage("加载失败！请注销后再设置服务器");

                Logout(app, frame);
                // The confirmation after the server dialog's 确定 is answered OK, so the new
                // settings apply at once and set off another logout.
                app.Answer("服务器信息已经被修改完成，是否即刻生效！", DialogResult.OK);
                // This node is kept so the final wait can tell a rebuilt tree, which has a new
                // node object, from the old one.
                TreeNode trading = Node(frame, "timebargin");
                ClickNode(frame, "serverSet");
                // Matched by Name and Modal, because the dialog is looked up as a plain Form.
                Form dialog = Wait<Form>(f => f.Name == "ServerSetForm" && f.Modal);
                ClickButton(dialog, "确定");
                app.WaitMessage("服务器信息已经被修改完成");
                // That logout reloads the tree on its own thread: the run ends once it has put in new nodes.
                WaitUntil(() => Node(frame, "timebargin") != null && Node(frame, "timebargin") != trading && !frame.isLogin);
            }
        }

        [Fact]
        public void ChangePasswordFromTheUserNode()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                ClickNode(frame, "chgPwd");
                ChangePW dialog = Wait<ChangePW>();
                On(dialog, () =>
                {
                    Get<TextBox>(dialog, "tbOldPassword").Text = "abc12345";
                    Get<TextBox>(dialog, "tbNewPassword").Text = "newpass99";
                    Get<TextBox>(dialog, "tbConfirmPassword").Text = "newpass98";
                });
                // The confirmation differs on purpose, so the first 确定 must fail with a message
                // and leave the dialog open for a retry.
                ClickButton(dialog, "确定");
                app.WaitMessage("两次输入的新密码不一致！");
                On(dialog, () => Get<TextBox>(dialog, "tbConfirmPassword").Text = "newpass99");
                ClickButton(dialog, "确定");
                app.WaitMessage("密码修改成功！");
                // DialogResult is set only after success, so this wait ends once the dialog is
                // done.
                WaitUntil(() => dialog.DialogResult == DialogResult.OK);
                Assert.Equal("newpass99", Global.Plugins.SysLogonInfo.Password);
                XmlDocument config = new XmlDocument();
                config.Load("Plugins/TradePlugin.xml");
                // The new password must be written both to the in-memory logon info and to
                // TradePlugin.xml; App restores that file on Dispose.
                Assert.Equal("newpass99", config.SelectSingleNode("//User[@TraderID='1001']/@Password").Value);
            }
        }

        [Fact]
        public void LogoutFindsThePluginsAnewAndANodeLogsInAgain()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                // The instance from before the logout is kept so the test can show that the logout
                // loaded the plugins again.
                IPlugin before = Global.Plugins.AvailablePlugins.Find("Trade").Instance;
                Logout(app, frame);
                Assert.NotSame(before, Global.Plugins.AvailablePlugins.Find("Trade").Instance);
                // A count of 6 means a complete plugin list after the reload.
                Assert.Equal(6, Global.Plugins.AvailablePlugins.Count);

                // The login thread leaves the dialog's controls to the dialog's own thread.
                Control.CheckForIllegalCrossThreadCalls = true;
                try
                {
                    Login(OpenLoginDialog(frame), "1001", "abc12345");
                    WaitUntil(() => frame.isLogin && PluginForm(frame, "TMainForm") != null);
                }
                finally
                {
                    // The switch is static, so it is turned off again even if the login fails,
                    // keeping later tests and this one's checks unaffected.
                    Control.CheckForIllegalCrossThreadCalls = false;
                }
                // The user node's text is the trader ID followed by 欢迎您.
                Assert.Equal("1001欢迎您", On(frame, () => Node(frame, "userFunction").Text));
            }
        }

        [Fact]
        public void EnvironmentChosenInTheLoginDialogIsSavedAndTheTradePluginFollows()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                Logout(app, frame);
                LoginForm dialog = OpenLoginDialog(frame);
                On(dialog, () =>
                {
                    ComboBox environments = Get<ComboBox>(dialog, "cbEnvrionment");
                    // Index 1 is the live environment; selecting it is expected to save at once,
                    // with no OK pressed.
                    Assert.Equal(new[] { "模拟环境", "实盘环境" }, new[] { environments.Items[0].ToString(), environments.Items[1].ToString() });
                    environments.SelectedIndex = 1;
                });
                XmlDocument config = new XmlDocument();
                config.Load("SysFrame.config");
                // The choice is stored under CurEnvironmentKey as "Real", and the Trade plugin's
                // Environment follows it.
                Assert.Equal("Real", config.SelectSingleNode("//CurEnvironmentKey").InnerText);
                Assert.Equal("Real", ((TradePlugin.Trade)Global.Plugins.AvailablePlugins.Find("Trade").Instance).Environment);
                // Close is posted because the dialog belongs to the UI thread and may still be in
                // its modal loop.
                Post(dialog, dialog.Close);
                // SysFrame.config itself is rewritten from its saved text when the App is
                // disposed.
                app.Set("CurEnvironmentKey", "Simulate");
            }
        }

        [Fact]
        public void MemberLogsAnAgencyCustomerOnAndLeavingAsks()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("2001", "abc12345");
                // A member account such as 2001 gets no bank node in its tree.
                Assert.Null(Node(frame, "bank"));
                ClickNode(frame, "agency");
                LoginForm dialog = Wait<LoginForm>(l => l.Modal);
                // In agency mode the same LoginForm labels its user field 客户账号.
                Assert.Equal("客户账号", On(dialog, () => Get<Label>(dialog, "labUsername").Text));
                Login(dialog, "3001", "000000");
                app.WaitMessage("登录失败！电话密码输入有误！");
                // The password box is disabled while a login attempt runs; typing before it is
                // enabled again could be lost.
                WaitUntil(() => On(dialog, () => Get<TextBox>(dialog, "password").Enabled));
                On(dialog, () => Get<TextBox>(dialog, "password").Text = "888888");
                Click(Get<Button>(dialog, "buttonLogin"));
                // The agency form reuses the name TMainForm and shows the title 电话下单.
                WaitUntil(() => frame.isAgencyLogin && PluginForm(frame, "TMainForm") != null && PluginForm(frame, "TMainForm").Text == "电话下单");

                // Cancel keeps the customer, and the tree answers again once the agency form logs the customer out.
                app.Answer("您确定要离开电话下单并注销当前客户吗？", DialogResult.Cancel);
                TreeNode trade = Node(frame, "timebargin");
                // Raises the tree's AfterSelect directly, as a mouse selection would, so that
                // leaving the agency form asks first; the Cancel rule keeps the customer.
                Post(frame, () => Call(frame, "treeView_AfterSelect", frame.treeView, new TreeViewEventArgs(trade, TreeViewAction.ByMouse)));
                app.WaitMessage("您确定要离开电话下单并注销当前客户吗？");
                ClickNode(frame, "timebargin");
                // Only the agency form's 注销客户 button logs the customer out here; the tree then
                // switches back to 网上交易.
                ClickButton(PluginForm(frame, "TMainForm"), "注销客户");
                WaitUntil(() => !frame.isAgencyLogin);
                ClickNode(frame, "timebargin");
                WaitUntil(() => PluginForm(frame, "TMainForm") != null && PluginForm(frame, "TMainForm").Text == "网上交易");

                ClickNode(frame, "agency");
                Login(Wait<LoginForm>(l => l.Modal), "3001", "888888");
                WaitUntil(() => frame.isAgencyLogin);
                app.Answer("您确定要离开电话下单并注销当前客户吗？", DialogResult.OK);
                // Cleared so that WaitMessage waits for the next box; otherwise the earlier text
                // would satisfy it at once.
                lock (app.Messages) app.Messages.Clear();
                Post(frame, () => Call(frame, "treeView_AfterSelect", frame.treeView, new TreeViewEventArgs(trade, TreeViewAction.ByMouse)));
                app.WaitMessage("您确定要离开电话下单并注销当前客户吗？");
                WaitUntil(() => !frame.isAgencyLogin);
            }
        }

        [Fact]
        public void SwitchSystemStartsSysFrameWithTheEncryptedLogon()
        {
            // A unique temp folder keeps runs apart; the stub program writes its arguments to
            // started.txt in its working folder.
            string root = Path.Combine(Path.GetTempPath(), "sysframe-switch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "FW"));
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            CompilerResults stub = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(root, "SysFrame.exe") },
                "class S { static void Main(string[] a) { System.IO.File.WriteAllText(\"started.txt\", string.Join(\" \", a)); } }");
            Assert.False(stub.Errors.HasErrors);
            // Saved so PATH can be restored in the finally block below.
            string path = Environment.GetEnvironmentVariable("PATH");
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                // Mono's shell start finds a bare file name on PATH only, not in the working folder.
                Environment.SetEnvironmentVariable("PATH", root + Path.PathSeparator + path);
                // The working folder is set two levels below root, and the test expects
                // started.txt to appear in root itself.
                Environment.CurrentDirectory = Path.Combine(root, "a", "b");
                try
                {
                    ClickNode(frame, "ChangeSysFrame");
                    WaitUntil(() => File.Exists(Path.Combine(root, "started.txt")));
                }
                finally
                {
                    // Restored before any assertion so a failure cannot leave the next test in the
                    // temp folder or with the changed PATH.
                    Environment.CurrentDirectory = Folder;
                    Environment.SetEnvironmentVariable("PATH", path);
                }
                // The file can exist before the stub has written its text, so the wait is for
                // non-empty content.
                WaitUntil(() => File.ReadAllText(Path.Combine(root, "started.txt")).Length > 0);
                // The stub receives "SysFrame.exe" first, then the trader ID and the password,
                // each encrypted by EncryptDESString.EncryptDES with its own key.
                Assert.Equal("SysFrame.exe " + EncryptDESString.EncryptDES("1001", "<ID_KEY>") + " " + EncryptDESString.EncryptDES("abc12345", "<PW_KEY>"),
                    File.ReadAllText(Path.Combine(root, "started.txt")));
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void SideBarAndAltKeysHideAndShowTheTree()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                SplitContainer tree = Get<SplitContainer>(frame, "splitContainer1");
                Label sideBar = Get<Label>(frame, "lbMinTreeView");
                // Calls the frame's KeyDown handler with Alt plus the key and returns whether the
                // tree panel is collapsed afterwards.
                Func<Keys, bool> alt = key => On(frame, () => { Call(frame, "Frame_KeyDown", frame, new KeyEventArgs(Keys.Alt | key)); return tree.Panel1Collapsed; });
                // Invokes the label's protected OnClick, so its Click subscribers run as for a
                // real click; each click toggles the tree.
                Assert.True(On(frame, () => { Call(sideBar, "OnClick", EventArgs.Empty); return tree.Panel1Collapsed; }));
                Assert.False(On(frame, () => { Call(sideBar, "OnClick", EventArgs.Empty); return tree.Panel1Collapsed; }));
                Assert.True(alt(Keys.Z));
                Assert.False(alt(Keys.Z));
                // Alt+D also collapses the tree panel, and it leaves MaximumSize set to the
                // working area, as the next assertion checks.
                Assert.True(alt(Keys.D));
                // Xvfb has no window manager to maximize a window: the frame asks for it within the working area.
                Assert.Equal(Screen.PrimaryScreen.WorkingArea.Size, On(frame, () => frame.MaximumSize));
                Assert.False(alt(Keys.X));
                // After Alt+X the tree shows again and the window state is back to Normal.
                Assert.Equal(FormWindowState.Normal, On(frame, () => frame.WindowState));
                // A resize reaches the frame's Resize subscribers.
                bool resized = false;
                // The width change runs on the frame's thread, where Resize is raised
                // synchronously, so the flag is set once On returns.
                On(frame, () => { frame.Resize += (sender, e) => resized = true; frame.Width -= 10; });
                Assert.True(resized);
            }
        }

        [Fact]
        public void TrayMenuExitAsksAndClosesThePlugins()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                ToolStripMenuItem open = Get<ToolStripMenuItem>(frame, "OPenToolStripMenuItem");
                ToolStripMenuItem exit = Get<ToolStripMenuItem>(frame, "ExitToolStripMenuItem");
                ClickButton(PluginForm(frame, "TMainForm"), "新消息");
                // The trade form's 新消息 marks the message node; opening from the tray menu shows
                // the messages and clears the mark.
                WaitUntil(() => On(frame, () => Node(frame, "message").Text) == "公告消息(有新消息)");
                On(frame, () => open.PerformClick());
                WaitUntil(() => PluginForm(frame, "MessageForm") != null && On(frame, () => Node(frame, "message").Text) == "公告消息");

                // When inserts this rule ahead of the constructor's OK rule for the same text, so
                // this exit is cancelled.
                app.Answer("确定要退出程序吗？", DialogResult.Cancel);
                Post(frame, exit.PerformClick);
                app.WaitMessage("确定要退出程序吗？");
                Assert.True(On(frame, () => frame.Visible));
                Assert.True(frame.isLogin);

                // Inserted ahead of the Cancel rule, so the second exit goes through.
                app.Answer("确定要退出程序吗？", DialogResult.OK);
                Post(frame, exit.PerformClick);
                WaitUntil(() => frame.IsDisposed);
                // Both confirmations were recorded in Messages, and closing the frame unloads
                // every plugin.
                Assert.Equal(new[] { "确定要退出程序吗？", "确定要退出程序吗？" }, app.Messages);
                Assert.Empty(Global.Plugins.AvailablePlugins);
            }
        }

        [Fact]
        public void PluginCallbacksReachTheFrame()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                Form trade = PluginForm(frame, "TMainForm");
                ClickButton(trade, "新消息");
                WaitUntil(() => On(frame, () => Node(frame, "message").Text) == "公告消息(有新消息)");
                ClickNode(frame, "message");
                WaitUntil(() => On(frame, () => Node(frame, "message").Text) == "公告消息");

                ClickButton(trade, "锁定");
                WaitUntil(() => !On(frame, () => frame.treeView.Enabled));
                ClickButton(trade, "解锁");
                WaitUntil(() => On(frame, () => frame.treeView.Enabled));

                // Collapsed first so the wait below proves that 系统消息 expanded the panel again.
                On(frame, () => Split(frame).Panel2Collapsed = true);
                ClickButton(trade, "系统消息");
                WaitUntil(() => !On(frame, () => Split(frame).Panel2Collapsed) && PluginForm(frame, "MessageForm") != null);

                ClickButton(trade, "退出交易");
                // 退出交易 in the plugin logs the whole frame out, just as the logout node does.
                WaitUntil(() => !frame.isLogin && Node(frame, "userFunction") == null);

                Login(OpenLoginDialog(frame), "1001", "abc12345");
                WaitUntil(() => frame.isLogin && PluginForm(frame, "TMainForm") != null);
                ClickButton(PluginForm(frame, "TMainForm"), "交易日变更");
                // A change of trading day shows this message, and the OK the watcher gives leads
                // to a logout.
                app.WaitMessage("交易日变更需重新登录，点击确定后注销！");
                WaitUntil(() => !frame.isLogin);
            }
        }

        [Fact]
        public void LockTradeFormFoldsTheLowerPanelToATabThatRestoresIt()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                SplitContainer split = On(frame, () => Split(frame));
                ClickNode(frame, "message");
                WaitUntil(() => PluginForm(frame, "MessageForm") != null);
                ClickButton(PluginForm(frame, "TMainForm"), "锁定交易窗口");
                // Locking fixes the splitter and takes the message form out of the lower panel,
                // leaving a folded tab.
                WaitUntil(() => On(frame, () => split.IsSplitterFixed && split.Panel2.Controls.Count == 0));
                On(frame, () =>
                {
                    split.Panel2.Refresh();
                    // The click lands at half the panel's width and 4 pixels from its top, on the
                    // folded tab, which must restore the splitter and the form.
                    Call(frame, "splitContainerForm_Panel2_MouseClick", split.Panel2, new MouseEventArgs(MouseButtons.Left, 1, split.Panel2.Width / 2, 4, 0));
                    Assert.False(split.IsSplitterFixed);
                    Assert.Equal("MessageForm", split.Panel2.Controls[0].Name);
                });
            }
        }

        [Fact]
        public void MarketInfoOpensWithTheMainWindow()
        {
            // Set comes before Start so the program finds MarketInfo when it starts; Dispose puts
            // the old value back.
            using (App app = new App().Set("MarketInfo", "http://127.0.0.1:18801/market.html").Start())
            {
                LoginAs("1001", "abc12345");
                Assert.Equal("市场信息", Wait<MarketInfo>().Text);
            }
        }

        [Fact]
        public void TitleIconBackgroundAndTreeColourComeFromTheFiles()
        {
            string icon = Path.Combine(Folder, "custom-test.ico");
            using (FileStream file = File.Create(icon))
                ((Icon)Global.Plugins.PMESResourceManager.GetObject("Main.ico")).Save(file);
            using (App app = new App())
            {
                // Written after new App() so the constructor has already saved the previous text
                // for Dispose to restore.
                File.WriteAllText(Path.Combine(Folder, "CustomProperties.xml"),
                    "<Custom><ImagePath>none.jpg</ImagePath><IconPath>" + icon + "</IconPath><Title>测试终端</Title><Version>9.9.9.9</Version></Custom>");
                app.Set("ColorR", "10").Set("ColorG", "20").Set("ColorB", "30").Start();
                Frame frame = LoginAs("1001", "abc12345");
                On(frame, () =>
                {
                    // The title is the file's Title followed by the program's own version 2.1; the
                    // Version in the file is not used.
                    Assert.Equal("测试终端2.1", frame.Text);
                    // The icon is taken from IconPath, which points to the copy of the program's
                    // Main.ico saved above.
                    Assert.Equal(32, frame.Icon.Width);
                    Assert.Equal(Color.FromArgb(10, 20, 30), frame.treeView.BackColor);
                });
                Assert.Equal("2.1", Global.Plugins.SystamVersion);
            }
            File.Delete(icon);

            // Without CustomProperties.xml the background is Custom/Main.jpg beside the program.
            string custom = Path.Combine(Folder, "Custom");
            // The second run has no CustomProperties.xml, since Dispose deleted the file that did
            // not exist before the first run.
            Directory.CreateDirectory(custom);
            using (Bitmap picture = new Bitmap(37, 23))
                picture.Save(Path.Combine(custom, "Main.jpg"), ImageFormat.Jpeg);
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                Assert.Equal(new Size(37, 23), On(frame, () => Split(frame).Panel1.BackgroundImage.Size));
            }
            Directory.Delete(custom, true);
        }

        [Fact]
        public void FrameAnswersTheDuplicateLoginCheckForItsOwnTrader()
        {
            using (App app = new App().Start())
            {
                Frame frame = LoginAs("1001", "abc12345");
                Func<string, IntPtr> answer = trader => On(frame, () =>
                {
                    // cbData counts one byte more than the trader's characters, for the string's
                    // terminator.
                    CopyDataStruct data = new CopyDataStruct { str = trader, cbData = trader.Length + 1 };
                    IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                    Marshal.StructureToPtr(data, pointer, false);
                    object[] args = { Message.Create(frame.Handle, WinSendMessage.WM_COPYDATA, IntPtr.Zero, pointer) };
                    // DefWndProc is called on the frame's thread; the result the frame sets in the
                    // Message is read back from args.
                    frame.GetType().GetMethod("DefWndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(frame, args);
                    return ((Message)args[0]).Result;
                });
                // The frame answers 1 only for the trader it has logged in, and 0 for any other.
                Assert.Equal((IntPtr)1, answer("1001"));
                Assert.Equal(IntPtr.Zero, answer("1002"));
                // A send to processes named NewSysFrame is expected to report false.
                Assert.False(WinSendMessage.SendMessageByProcessName("NewSysFrame", "1001", IntPtr.Zero));
            }
        }
    }
}
